/*
 * Turns each clear-data kind into its display name, taken from the resource strings, with one case
 * for each enum member.
 */
using Garlavia.Melmedor.Infrastructure.Properties;

namespace Garlavia.Melmedor.AS950.ClearData
{
    public static class ClearDataTypeExtensions
    {
        public static string GetName(this ClearDataType clearDataType)
        {
            switch (clearDataType)
            {
                case ClearDataType.MeasurementData:
                    return Resources.AS950_ClearData_ClearDataType_MeasurementData_Name;

                case ClearDataType.AlarmData:
                    return Resources.AS950_ClearData_ClearDataType_AlarmData_Name;

                case ClearDataType.EventData:
                    return Resources.AS950_ClearData_ClearDataType_EventData_Name;

                case ClearDataType.SampleData:
                    return Resources.AS950_ClearData_ClearDataType_SampleData_Name;

                case ClearDataType.SensorDiagnosticData:
                    return Resources.AS950_ClearData_ClearDataType_SensorDiagnosticData_Name;

                // A value outside the five defined members, such as zero or an integer cast to the
                // enum, lands here and gets the unknown name rather than throwing.
                default:
                    return Resources.AS950_ClearData_ClearDataType_Unknown_Name;
            }
        }
    }
}
