/*
 * Translates the AS950 Modbus sensor enumeration into a display name and into the application-wide
 * SensorType used elsewhere, for example by the diagnostics view model's CurrentView switch. Both
 * methods are stateless switches. Status values such as detection in progress, not detected,
 * unknown and logger use localized resource strings, while actual sensor models return fixed
 * product names that are not translated.
 */
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Properties;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public static class AS950SensorTypes
    {
        /// <summary>
        /// Returns the label to show for a sensor; any enum value without a case yields an empty
        /// string rather than throwing.
        /// </summary>
        public static string GetName(Modbus.Garlavia.AS950.Enumerations.SensorType sensor)
        {
            switch (sensor)
            {
                case Modbus.Garlavia.AS950.Enumerations.SensorType.DetectionInProgress:
                    return Resources.AS950_SensorDiagnostics_AS950SensorTypes_DetectInProgress;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.NotDetected:
                    return Resources.AS950_SensorDiagnostics_AS950SensorTypes_NotDetected;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.UnknownSensor:
                    return Resources.AS950_SensorDiagnostics_AS950SensorTypes_UnknownSensor;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.Logger:
                    return Resources.AS950_SensorDiagnostics_AS950SensorTypes_Logger;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.FloDar:
                    return "FLO-DAR";
                case Modbus.Garlavia.AS950.Enumerations.SensorType.FloTote3:
                    return "FLO-TOTE 3";
                case Modbus.Garlavia.AS950.Enumerations.SensorType.SVS:
                    return "SVS";
                case Modbus.Garlavia.AS950.Enumerations.SensorType.AV9000:
                    return "AV9000";
                case Modbus.Garlavia.AS950.Enumerations.SensorType.US9000:
                    return "US9000";
                case Modbus.Garlavia.AS950.Enumerations.SensorType.Ph:
                    return "pH";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps to the common sensor type; several inputs share a result, for example both
        /// NotDetected and UnknownSensor give SensorType.NotDetected.
        /// </summary>
        public static SensorType GetCommonSensorType(Modbus.Garlavia.AS950.Enumerations.SensorType sensor)
        {
            switch (sensor)
            {
                case Modbus.Garlavia.AS950.Enumerations.SensorType.DetectionInProgress:
                    return SensorType.DetectInProgress;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.NotDetected:
                    return SensorType.NotDetected;
                // Unknown sensors are reported as not detected, so callers cannot tell the two
                // apart after this mapping.
                case Modbus.Garlavia.AS950.Enumerations.SensorType.UnknownSensor:
                    return SensorType.NotDetected;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.Logger:
                    return SensorType.OnboardLogger;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.FloDar:
                    return SensorType.FloDarSensor;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.FloTote3:
                    return SensorType.FloToteSensor;
                // SVSSensor has no case in AS950SensorDiagnosticsViewModel.CurrentView, so an SVS
                // record produces no diagnostics control there.
                case Modbus.Garlavia.AS950.Enumerations.SensorType.SVS:
                    return SensorType.SVSSensor;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.AV9000:
                    return SensorType.AV9000Sensor;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.US9000:
                    return SensorType.US9000Sensor;
                case Modbus.Garlavia.AS950.Enumerations.SensorType.Ph:
                    return SensorType.pHSensor;
                // Unlisted values map to DetectInProgress; for the same input, GetName gives an
                // empty string.
                default:
                    return SensorType.DetectInProgress;
            }
        
    }
    }
}
