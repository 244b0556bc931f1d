/*
 * Names the long-running steps that a connection can report in progress updates; None, which is
 * zero, stands for no step.
 */
namespace Garlavia.Melmedor.AS950.Communications
{
    public enum ConnectionTaskType
    {
        None = 0,
        ReadingLoggerProgramSettings = 1,
        WritingFirmwareToLogger = 2,
        RebootingLogger = 3,
        ValidatingLoggerFirmware = 4,
        WritingLoggerProgramSettings = 5,
        InstrumentDescriptorRead = 6,
        RestoringFactoryDefaults = 7
    }
}
