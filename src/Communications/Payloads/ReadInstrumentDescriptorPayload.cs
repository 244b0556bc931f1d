/*
 * Result of reading the instrument descriptor, which carries the descriptor object itself.
 */
using Modbus.Garlavia.AS950.InstrumentDescriptor;

namespace Garlavia.Melmedor.AS950.Communications.Payloads
{
    public class ReadInstrumentDescriptorPayload : AS950ConnectionPayloadBase
    {
        public IInstrumentDescriptor InstrumentDescriptor { get; set; }
    }
}
