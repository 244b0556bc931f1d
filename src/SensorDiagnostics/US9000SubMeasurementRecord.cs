/*
 * One point of the Us9000 diagnostics graph: a position counted from 1, a distance kept in inches
 * and the user's length unit at the time it was made; no conversion happens here.
 */
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class US9000SubMeasurementRecord
    {
        public US9000SubMeasurementRecord(int measurementNumber, float distanceInches, MeasurementUnitType userDistanceUnit)
        {
            MeasurementNumber = measurementNumber;
            DistanceInches = distanceInches;
            UserDistanceUnit = userDistanceUnit;
        }

        #region Presentation Support Properties

        public int MeasurementNumber { get; private set; }

        /// <summary>
        /// Always inches, matching DistanceInches.
        /// </summary>
        public MeasurementUnitType BaseDistanceUnit { get { return MeasurementUnitType.Inch; } }

        public MeasurementUnitType UserDistanceUnit { get; private set; }

        public float DistanceInches { get; private set; }

        #endregion // Presentation Support Properties
    }
}
