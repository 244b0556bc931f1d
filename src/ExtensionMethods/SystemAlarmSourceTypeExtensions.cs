/*
 * Turns a SystemAlarmSourceType into a localized display name by switching over the enum and
 * returning the matching generated resource property. No state is kept, and each call does a
 * single lookup. Values without a case fall through to an unknown-alarm text.
 */
using Garlavia.Melmedor.Infrastructure.Properties;
using Modbus.Garlavia.AS950.Enumerations;

namespace Garlavia.Melmedor.AS950.ExtensionMethods
{
    /// <summary>
    /// An extension class, so callers write value.GetName() on any SystemAlarmSourceType.
    /// </summary>
    public static class SystemAlarmSourceTypeExtensions
    {
        public static string GetName(this SystemAlarmSourceType sysAlarmType)
        {
            // The resource property names use the SystemAlarmTypeExtensions segment rather than
            // this class's name, so a new case must use that segment to reach its generated
            // property.
            switch(sysAlarmType)
            {
                case SystemAlarmSourceType.SampleProgramStart:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_SampleProgramStart_Name;

                case SystemAlarmSourceType.SampleProgramEnd:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_SampleProgramEnd_Name;

                case SystemAlarmSourceType.BottleChange:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_BottleChange_Name;

                case SystemAlarmSourceType.PumpForward:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_PumpForward_Name;

                case SystemAlarmSourceType.PurgeReverse:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_PumpReverse_Name;

                case SystemAlarmSourceType.SampleComplete:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_SampleComplete_Name;

                case SystemAlarmSourceType.EntireSample:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_EntireSample_Name;

                case SystemAlarmSourceType.MissedSample:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_MissedSample_Name;

                case SystemAlarmSourceType.PurgeError:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_PurgeError_Name;

                case SystemAlarmSourceType.DistributorError:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_DistributorError_Name;

                case SystemAlarmSourceType.PumpFault:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_PumpFault_Name;

                case SystemAlarmSourceType.FullBottle:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_FullBottle_Name;

                // NotAssigned has its own text, separate from the default, so an unassigned source
                // and an unrecognized value read differently.
                case SystemAlarmSourceType.NotAssigned:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_NotAssigned_Name;

                // Any value without a case, including an integer cast to the enum that matches no
                // member, ends here and gets the unknown-alarm text instead of an exception.
                default:
                    return Infrastructure.Properties.Resources.AS950_ExtensionMethods_SystemAlarmTypeExtensions_UnknownAlarm_Name;
            }
        }
    }
}
