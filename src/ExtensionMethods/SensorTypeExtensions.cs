/*
 * Maps each SensorType to a localized display name taken from the generated resource properties;
 * FirmwareDevice.DisplayName gets its text this way.
 */
using Garlavia.Melmedor.Infrastructure.Properties;
using Modbus.Garlavia.AS950.Enumerations;

namespace Garlavia.Melmedor.AS950.ExtensionMethods
{
    public static class SensorTypeExtensions
    {
        /// <summary>
        /// Returns a string for every input: listed values get their own resource, and everything
        /// else goes to the default branch.
        /// </summary>
        public static string GetName(this SensorType sensorType)
        {
            switch(sensorType)
            {
                case SensorType.Av9000:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_Av9000_Name;

                case SensorType.DetectInProgress:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_DetectInProgress_Name;

                case SensorType.FloDar:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_FloDar_Name;

                case SensorType.FloTote:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_FloTote_Name;

                // The resource property names don't always follow the enum casing (IO9000 here, pH
                // below), so a new case needs the exact generated property name.
                case SensorType.Io9000:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_IO9000_Name;

                case SensorType.Logger:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_Logger_Name;

                case SensorType.NotDetected:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_NotDetected_Name;

                case SensorType.Svs:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_Svs_Name;

                case SensorType.Us9000:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_Us9000_Name;

                case SensorType.Ph:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_pH_Name;

                // Covers enum members that have no case of their own and any integer cast to
                // SensorType that matches no member, and returns the unknown-sensor text instead
                // of throwing.
                default:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SensorTypeExtensions_UnknownSensor_Name;
            }
        }
    }
}
