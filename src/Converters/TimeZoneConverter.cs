/*
 * Converts between the data model's TimeZoneType and the AS950 Modbus TimeZoneType by numeric
 * cast.
 */
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.AS950.Converters
{
    public static class TimeZoneConverter
    {
        public static TimeZoneType GetTimeZoneType(Modbus.Garlavia.AS950.Enumerations.TimeZoneType value)
        {
            // The cast matches members by underlying number, not by name, and passes out-of-range
            // values through unchanged.
            return (TimeZoneType)value;
        }

        public static Modbus.Garlavia.AS950.Enumerations.TimeZoneType GetTimeZoneType(TimeZoneType value)
        {
            return (Modbus.Garlavia.AS950.Enumerations.TimeZoneType)value;
        }
    }
}
