/*
 * Result of reading the program template, which carries the instrument's program settings object.
 */
using Modbus.Garlavia.AS950.ProgramSettings;

namespace Garlavia.Melmedor.AS950.Communications.Payloads
{
    public class ReadProgramTemplatePayload : AS950ConnectionPayloadBase
    {
        public IProgramSettings InstProgramSettings { get; set; }
    }
}
