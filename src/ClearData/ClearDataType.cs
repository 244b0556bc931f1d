/*
 * Kinds of stored data that a clear request can target, numbered from one.
 */
namespace Garlavia.Melmedor.AS950.ClearData
{
    public enum ClearDataType
    {
        MeasurementData = 1,
        AlarmData = 2,
        EventData = 3,
        SampleData = 4,
        SensorDiagnosticData = 5,
    }
}
