/*
 * Progress report for a factory-defaults restore, giving the current step and elapsed seconds,
 * which start as null.
 */
namespace Garlavia.Melmedor.AS950.Communications.Progress
{
	public class RestoreFactoryDefaultsProgress
	{
		public ConnectionTaskType ConnectionTaskType { get; set; }
		public int? ElapsedSeconds { get; set; }

		public RestoreFactoryDefaultsProgress()
		{
			ConnectionTaskType = ConnectionTaskType.None;
			ElapsedSeconds = null;
		}
	}
}
