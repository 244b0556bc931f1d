/*
 * Immutable FFT point pairing a frequency with a velocity. It keeps the raw ft/s value and also a
 * copy converted once, at construction, into the user's chosen unit.
 */
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.DataModel.Converters;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class FFTDataRecord
    {
        public FFTDataRecord(float frequency, float velocityFps, MeasurementUnitType userVelocityUnit)
        {
            Frequency = frequency;
            VelocityFps = velocityFps;
            UserVelocityUnit = userVelocityUnit;
            // The converter's result is cast to float, so any precision beyond float is dropped.
            UserVelocity = (float)DataConverter.Convert(velocityFps, MeasurementUnitType.FtSec, userVelocityUnit);
        }

        public float Frequency { get; private set; }
        public MeasurementUnitType UserVelocityUnit { get; private set; }
        public float VelocityFps { get; private set; }
        public float UserVelocity { get; private set; }
    }
}
