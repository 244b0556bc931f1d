/*
 * Checks the static converters that turn AS950 alarm-log entries and channel information into
 * data-model types. A System alarm takes its association from its system alarm source and has no
 * trigger, while a Channel alarm takes its trigger and association from its channel. Values the
 * converters cannot map throw ArgumentOutOfRangeException.
 */
using System;
using Garlavia.Melmedor.AS950.Converters;
using Garlavia.Melmedor.DataModel;
using Modbus.Garlavia.AS950;
using Modbus.Garlavia.AS950.AlarmLog;
using Modbus.Garlavia.AS950.Enumerations;
using Xunit;
using ChannelType = Garlavia.Melmedor.DataModel.ChannelType;
using DeviceChannel = Modbus.Garlavia.AS950.Enumerations.ChannelType;

namespace Garlavia.Melmedor.AS950.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void AlarmRecordsConvertBySystemOrChannelTypeAndAnUnknownStatusIsRefused()
        {
            var system = new AlarmLogEntry { AlarmType = AlarmType.System, AlarmStatus = AlarmStatusType.Active, SystemAlarmSource = SystemAlarmSourceType.CO };
            Assert.Equal(AlarmStateType.Active, AlarmTypeConverters.GetAlarmState(system));
            Assert.Equal(AlarmSourceType.System, AlarmTypeConverters.GetAlarmSource(system));
            Assert.Equal(AlarmTriggerType.NA, AlarmTypeConverters.GetAlarmTriggerType(system));
            // For a system alarm the association is the DisplayVariableType that matches the
            // source, cast to short.
            Assert.Equal((short)DisplayVariableType.CO, AlarmTypeConverters.GetAlarmAssociation(system));

            var channel = new AlarmLogEntry
            {
                AlarmType = AlarmType.Channel,
                AlarmStatus = AlarmStatusType.Cleared,
                TriggerType = ChannelAlarmTriggerType.HighHigh,
                Channel = new ChannelInformation { ChannelSource = ChannelSourceType.AverageOfAll, ChannelParameter = DeviceChannel.CO, ChannelParameterOriginal = DeviceChannel.Unknown }
            };
            Assert.Equal(AlarmStateType.Cleared, AlarmTypeConverters.GetAlarmState(channel));
            Assert.Equal(AlarmSourceType.Channel, AlarmTypeConverters.GetAlarmSource(channel));
            Assert.Equal(AlarmTriggerType.HighHigh, AlarmTypeConverters.GetAlarmTriggerType(channel));
            // A channel that averages CO over all sources, with no original parameter, associates
            // as the data model's AverageCO channel type.
            Assert.Equal((short)ChannelType.AverageCO, AlarmTypeConverters.GetAlarmAssociation(channel));

            // An AlarmStatus of 7, with nothing else set, has no state mapping and is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => AlarmTypeConverters.GetAlarmState(new AlarmLogEntry { AlarmStatus = (AlarmStatusType)7 }));
        }

        [Fact]
        public void AnAverageCorrectedToO2TakesItsWithO2TypeAndAnAverageOfAnotherParameterIsRefused()
        {
            var average = new ChannelInformation { ChannelSource = ChannelSourceType.AverageOfAll, ChannelParameter = DeviceChannel.NOX, ChannelParameterOriginal = DeviceChannel.Unknown };
            // With the original parameter Unknown the average is taken as it is, so NOX maps to
            // AverageNOX.
            Assert.Equal(ChannelType.AverageNOX, ChannelTypeConverters.GetChannelType(average));

            // Mutates the same object; setting the original parameter to the averaged one selects
            // the corrected-to-O2 variant.
            average.ChannelParameterOriginal = DeviceChannel.NOX;
            Assert.Equal(ChannelType.AverageNOXWithO2, ChannelTypeConverters.GetChannelType(average));

            // Averaging O2 itself is refused, even with the original still set to NOX.
            average.ChannelParameter = DeviceChannel.O2;
            Assert.Throws<ArgumentOutOfRangeException>(() => ChannelTypeConverters.GetChannelType(average));
        }
    }
}
