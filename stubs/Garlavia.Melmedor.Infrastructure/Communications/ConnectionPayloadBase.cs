// Stand-in for the host program's ConnectionPayloadBase (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Communications
{
    /// <summary>
    /// The result of an instrument operation; Exception is set when it failed.
    /// </summary>
    public abstract class ConnectionPayloadBase
    {
        protected ConnectionPayloadBase(InstrumentType instrumentType)
        {
        }

        public Exception Exception { get; set; }
    }
}
