/*
 * Builds one DataChannelType for every ChannelType enum value when the type is first used, and
 * indexes each instance both by its short Id and by the enum value, so both lookups return the
 * same object. Display text is read from resources on every access, keyed by the enum name, using
 * the static CultureInfo.
 */
using System.Collections.Generic;
using System.Globalization;

using Modbus.Garlavia.AS950.Enumerations;
using Garlavia.Melmedor.AS950.ExtensionMethods;

namespace Garlavia.Melmedor.AS950.ExtensionMethods
{
    public class DataChannelType
    {
        const string ResourcePrefix = "Modbus_Garlavia_AS950_DataChannelType_";

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so two enum names sharing one value would make
        /// type initialization fail.
        /// </summary>
        static DataChannelType()
        {
            DataChannelTypesById = new Dictionary<short, DataChannelType>();
            DataChannelTypesByChannelType = new Dictionary<ChannelType, DataChannelType>();

            foreach(ChannelType ct in System.Enum.GetValues(typeof(ChannelType)))
            {
                DataChannelType cType = new DataChannelType(ct);
                DataChannelTypesById.Add((short)ct, cType);
                DataChannelTypesByChannelType.Add(ct, cType);
            }
        }

        public DataChannelType(ChannelType channelType)
        {
            ChannelType = channelType;
            // Id is the enum value narrowed to short.
            Id = (short)ChannelType;
        }

        #region Presentation Support Properties

        /// <summary>
        /// Shared by all instances; when it is null, ResourceManager falls back to the current UI
        /// culture.
        /// </summary>
        public static CultureInfo CultureInfo { get; set; }

        public static IDictionary<short, DataChannelType> DataChannelTypesById { get; private set; }

        public static IDictionary<ChannelType, DataChannelType> DataChannelTypesByChannelType { get; private set; }

        public string Abbreviation
        {
            get
            {
                // For a value named X the key is the prefix, then X, then _Abbreviation; GetString
                // returns null when no such key exists, and FullName builds its key the same way.
                string resourceId = ResourcePrefix + ChannelType.ToString() + "_Abbreviation";
                return Infrastructure.Properties.Resources.ResourceManager.GetString(resourceId, CultureInfo);
            }
        }

        public ChannelType ChannelType { get; private set; }

        public string FullName
        {
            get
            {
                string resourceId = ResourcePrefix + ChannelType.ToString() + "_FullName";
                return Infrastructure.Properties.Resources.ResourceManager.GetString(resourceId, CultureInfo);
            }
        }

        public short Id { get; private set; }

        #endregion // Presentation Support Properties
    }
}
