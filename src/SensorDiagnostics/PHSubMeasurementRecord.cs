/*
 * Immutable pair of a measurement number and a pH value, both set only through the constructor.
 */
namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class PHSubMeasurementRecord
    {
        public PHSubMeasurementRecord(int measurementNumber, float pHValue)
        {
            MeasurementNumber = measurementNumber;
            this.pHValue = pHValue;
        }
        public int MeasurementNumber { get; private set; }
        public float pHValue { get; private set; }
    }
}
