/*
 * Base result for AS950 operations that tags every payload with the AS950 instrument type; the
 * second constructor also records a failure's exception.
 */
using System;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Communications;

namespace Garlavia.Melmedor.AS950.Communications.Payloads
{
    public class AS950ConnectionPayloadBase : ConnectionPayloadBase
    {
        public AS950ConnectionPayloadBase() : base(InstrumentType.AS950) { }
        public AS950ConnectionPayloadBase(Exception exception) : this() { Exception = exception; }
    }
}
