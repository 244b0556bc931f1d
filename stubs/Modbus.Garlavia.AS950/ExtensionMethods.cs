// Stand-in for the maker's AS950 device library extension methods (Modbus.Garlavia.AS950); not the real one.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Modbus.Garlavia.AS950.Enumerations;

namespace Modbus.Garlavia.AS950.ExtensionMethods
{
    public static class AS950ExtensionMethods
    {
        public static T FromXml<T>(this string xml)
        {
            return (T)XmlSerializerOf<T>.Serializer.Deserialize(new StringReader(xml));
        }

        /// <summary>The unit the instrument logs a parameter in.</summary>
        public static UnitType GetBaseUnit(this ChannelType channelType)
        {
            switch (channelType)
            {
                case ChannelType.CO:
                case ChannelType.NO:
                case ChannelType.NO2:
                case ChannelType.NOX:
                case ChannelType.SO2:
                case ChannelType.THC:
                case ChannelType.NMHC:
                case ChannelType.CH4:
                case ChannelType.H2S:
                case ChannelType.TRS:
                    return UnitType.ppmdb;
                case ChannelType.COO2:
                case ChannelType.COSO2:
                case ChannelType.NOXO2:
                case ChannelType.COSO2O2:
                case ChannelType.NOXSO2:
                case ChannelType.NOXSO2O2:
                    return UnitType.ppmdbO2;
                case ChannelType.O2:
                case ChannelType.Efficiency:
                    return UnitType.NA;
                case ChannelType.Velocity:
                    return UnitType.fps;
                case ChannelType.StackFlow:
                    return UnitType.cfm;
                case ChannelType.H2O:
                    return UnitType.inH2O;
                default:
                    return UnitType.Unknown;
            }
        }

        /// <summary>Display name of an enumeration value: words split at capitals, '_' read as '.'.</summary>
        public static string GetName(this Enum value, CultureInfo culture)
        {
            string name = value.ToString();
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                {
                    text.Append(' ');
                }
                if (i > 0 && char.IsDigit(name[i]) && char.IsLetter(name[i - 1]))
                {
                    text.Append(' ');
                }
                text.Append(name[i] == '_' ? culture.NumberFormat.NumberDecimalSeparator[0] : name[i]);
            }
            return text.ToString();
        }

        internal static class XmlSerializerOf<T>
        {
            public static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        }
    }
}
