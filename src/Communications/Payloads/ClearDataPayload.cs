/*
 * Result of a clear request, echoing back which kind of data it targeted.
 */
using Garlavia.Melmedor.AS950.ClearData;

namespace Garlavia.Melmedor.AS950.Communications.Payloads
{
    public class ClearDataPayload : AS950ConnectionPayloadBase
    {
        public ClearDataType ClearDataType { get; set; }
    }
}
