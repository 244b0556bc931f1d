/*
 * Identifies which part of the instrument's contents a download is handling; None is zero.
 */
namespace Garlavia.Melmedor.AS950.DownloadData
{
	public enum DownloadTaskType
	{
		None = 0,
		InstrumentDescriptor = 1,
		ProgramSettings = 2,
		GeneralSettings = 3,
		MfgSettings = 4,
		DataLog = 5,
		EventLog = 6,
		FileLog = 7,
		AlarmLog = 8,
		SampleLog = 9
	}
}
