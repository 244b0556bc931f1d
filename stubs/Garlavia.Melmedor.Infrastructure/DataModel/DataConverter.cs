// Stand-in for the host program's unit converter (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;

namespace Garlavia.Melmedor.DataModel.Converters
{
    /// <summary>
    /// Converts a value between two units of one quantity.
    /// </summary>
    public static class DataConverter
    {
        // unit -> (quantity, factor to the SI unit, offset added after the factor)
        private static readonly Dictionary<MeasurementUnitType, Tuple<string, double, double>> Units =
            new Dictionary<MeasurementUnitType, Tuple<string, double, double>>
            {
                { MeasurementUnitType.Inch, Tuple.Create("length", 0.0254, 0.0) },
                { MeasurementUnitType.fps, Tuple.Create("velocity", 0.3048, 0.0) },
                { MeasurementUnitType.GallonsPerMinute, Tuple.Create("flow", 0.003785411784 / 60.0, 0.0) },
                { MeasurementUnitType.cfm, Tuple.Create("flow", 0.028316846592 / 60.0, 0.0) },
                { MeasurementUnitType.Nm3hr, Tuple.Create("flow", 1.0 / 3600.0, 0.0) },
                { MeasurementUnitType.DegCelsius, Tuple.Create("temperature", 1.0, 0.0) },
                { MeasurementUnitType.F, Tuple.Create("temperature", 5.0 / 9.0, -160.0 / 9.0) },
                { MeasurementUnitType.Pa, Tuple.Create("pressure", 1.0, 0.0) },
                { MeasurementUnitType.kPa, Tuple.Create("pressure", 1000.0, 0.0) },
                { MeasurementUnitType.inH2O, Tuple.Create("pressure", 249.08891, 0.0) },
                { MeasurementUnitType.g, Tuple.Create("mass", 0.001, 0.0) },
                { MeasurementUnitType.oz, Tuple.Create("mass", 0.028349523125, 0.0) },
            };

        /// <exception cref="ArgumentException">The units are unknown or measure different quantities.</exception>
        public static double Convert(double value, MeasurementUnitType fromUnit, MeasurementUnitType toUnit)
        {
            if (fromUnit == toUnit)
                return value;

            Tuple<string, double, double> from, to;
            if (!Units.TryGetValue(fromUnit, out from) || !Units.TryGetValue(toUnit, out to) || from.Item1 != to.Item1)
                throw new ArgumentException(string.Format("Cannot convert {0} to {1}.", fromUnit, toUnit));

            return (value * from.Item2 + from.Item3 - to.Item3) / to.Item2;
        }
    }
}
