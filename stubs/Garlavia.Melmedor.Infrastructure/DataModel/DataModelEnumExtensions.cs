// Stand-in for the host program's GetShortName extensions on data model enums (Garlavia.Melmedor.Infrastructure); not the real one.
using System.Collections.Generic;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.ExtensionMethods
{
    public static class DataModelEnumExtensions
    {
        private static readonly Dictionary<MeasurementUnitType, string> UnitNames = new Dictionary<MeasurementUnitType, string>
        {
            { MeasurementUnitType.NA, string.Empty },
            { MeasurementUnitType.Inch, "in" },
            { MeasurementUnitType.fps, "ft/s" },
            { MeasurementUnitType.GallonsPerMinute, "gpm" },
            { MeasurementUnitType.DegCelsius, "\u00b0C" },
            { MeasurementUnitType.F, "\u00b0F" },
            { MeasurementUnitType.Nm3hr, "Nm\u00b3/h" },
            { MeasurementUnitType.ppmdb, "ppm db" },
            { MeasurementUnitType.ppmdbO2, "ppm db O2" },
            { MeasurementUnitType.ppmwb, "ppm wb" },
            { MeasurementUnitType.ppmDry, "ppm dry" },
            { MeasurementUnitType.mgm3, "mg/m\u00b3" },
            { MeasurementUnitType.mgm3db, "mg/m\u00b3 db" },
            { MeasurementUnitType.mgm3db15O2, "mg/m\u00b3 db 15% O2" },
            { MeasurementUnitType.ugm3db, "\u00b5g/m\u00b3 db" },
            { MeasurementUnitType.ugm3dbO2, "\u00b5g/m\u00b3 db O2" },
            { MeasurementUnitType.ngm3db, "ng/m\u00b3 db" },
            { MeasurementUnitType.ngm3dbO2, "ng/m\u00b3 db O2" },
            { MeasurementUnitType.mgNm3Dry, "mg/Nm\u00b3 dry" },
            { MeasurementUnitType.mg_mDry, "mg/m\u00b3 dry" },
            { MeasurementUnitType.ug_mDry, "\u00b5g/m\u00b3 dry" },
            { MeasurementUnitType.lbdscf, "lb/dscf" },
            { MeasurementUnitType.lbdscfO2, "lb/dscf O2" },
            { MeasurementUnitType.mgdscm, "mg/dscm" },
            { MeasurementUnitType.mgdscmO2, "mg/dscm O2" },
            { MeasurementUnitType.mLL, "mL/L" },
            { MeasurementUnitType.NmLL, "NmL/L" },
        };

        /// <summary>The unit's symbol, e.g. "ft/s"; units without one give their name.</summary>
        public static string GetShortName(this MeasurementUnitType value)
        {
            string name;
            return UnitNames.TryGetValue(value, out name) ? name : value.ToString();
        }

        /// <summary>The channel's abbreviation, e.g. "CO" for CO and AS950COChannel, "Avg CO O2" for AverageCOWithO2.</summary>
        public static string GetShortName(this ChannelType value)
        {
            if (value == ChannelType.Ph)
                return "pH";

            var name = value.ToString();
            if (name.StartsWith("AS950"))
                name = name.Substring(5);
            if (name.EndsWith("Channel"))
                name = name.Substring(0, name.Length - 7);
            return name.Replace("Average", "Avg ").Replace("WithO2", " O2");
        }
    }
}
