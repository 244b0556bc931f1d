/*
 * Progress report for a firmware update, giving the current step, elapsed seconds, firmware
 * version, percentage complete and whether hardware detection is running.
 */
namespace Garlavia.Melmedor.AS950.Communications.Progress
{
	public class UpdateFirmwareProgress
	{
		public ConnectionTaskType ConnectionTaskType { get; set; }
		public int? ElapsedSeconds { get; set; }
		public float FirmwareVersion { get; set; }
		public float PercentComplete { get; set; }
		public bool IsDetectingHardware { get; set; }

		public UpdateFirmwareProgress()
		{
			ConnectionTaskType = ConnectionTaskType.None;
			// The version starts at minus one rather than zero.
			FirmwareVersion = -1;
			PercentComplete = 0;
			ElapsedSeconds = null;
			IsDetectingHardware = false;
		}
	}
}
