/*
 * Pairs a sensor type with a firmware version string that callers fill in, and works out the
 * display name from the type each time it is read.
 */
using Modbus.Garlavia.AS950.Enumerations;
using Garlavia.Melmedor.AS950.ExtensionMethods;

namespace Garlavia.Melmedor.AS950.FirmwareUpdate
{
    public class FirmwareDevice
    {
        public FirmwareDevice(SensorType deviceType)
        {
            DeviceType = deviceType;
        }

        #region Presentation Support Properties

        public SensorType DeviceType { get; private set; }

        public string CurrentFirmwareVersion { get; set; }

        public string DisplayName { get { return DeviceType.GetName(); } }

        #endregion // Presentation Support Properties
    }
}
