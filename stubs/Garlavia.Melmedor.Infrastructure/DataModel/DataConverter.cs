// Stand-in for the host program's unit converter (Garlavia.Melmedor.Infrastructure); not the real one.
using System;

namespace Garlavia.Melmedor.DataModel.Converters
{
    public static class DataConverter
    {
        /// <summary>
        /// The module converts only velocities, from ft/s, and ft/s is the one velocity unit here,
        /// so a value converts only to its own unit.
        /// </summary>
        /// <exception cref="ArgumentException">The units differ.</exception>
        public static double Convert(double value, MeasurementUnitType fromUnit, MeasurementUnitType toUnit)
        {
            if (fromUnit != toUnit)
                throw new ArgumentException(string.Format("Cannot convert {0} to {1}.", fromUnit, toUnit));

            return value;
        }
    }
}
