/*
 * Translates fields of an AS950 alarm log record into the data model's alarm values: the alarm
 * state, its source, the trigger sub-type, the associated variable or channel number, and the base
 * and user units. Every method is static and keeps no state, takes the same record type, and
 * rejects a null record first. All of them except GetAlarmState branch on the record's AlarmType.
 * System alarms read their configuration as an ISystemAlarm. Channel alarms read an IChannelAlarm
 * configuration or the channel information, which is then handed to ChannelTypeConverters or
 * MeasurementUnitConverter. The methods differ on values they cannot map: some return NA or null,
 * while others throw.
 */
using System;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.AS950.Converters
{
	/// <summary>
	/// Provides methods for converting alarm log records to Garlavia.Melmedor.DataModel alarm values.
	/// </summary>
	public static class AlarmTypeConverters
	{
        /// <summary>
        /// Converts from the AlarmStatusType to the Garlavia.MELMEDOR.DataModel.AlarmStateType.
        /// </summary>
        /// <param name="value">The IAlarmLogRecord with an AlarmStatusType to convert from.</param>
        /// <returns>A converted Garlavia.Melmedor.DataModel.AlarmStateType.</returns>
        public static AlarmStateType GetAlarmState(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            // This null check, and the same check in each method below, runs first, so a null
            // record gives ArgumentNullException before any property of it is read.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Only Cleared and Active have a counterpart. Any other status throws from the default
            // case, including a numeric value cast into the enum that has no name.
            switch (value.AlarmStatus)
            {
                case Modbus.Garlavia.AS950.Enumerations.AlarmStatusType.Cleared:
                    return AlarmStateType.Cleared;
                case Modbus.Garlavia.AS950.Enumerations.AlarmStatusType.Active:
                    return AlarmStateType.Active;
                default:
                    throw new ArgumentOutOfRangeException("value", string.Format("Invalid AlarmStatus: {0}", value.AlarmStatus));
            }
        }

        /// <summary>
        /// Converts from AlarmType to the Garlavia.Melmedor.DataModel.AlarmSource.
        /// </summary>
        /// <param name="value">The IAlarmLogRecord with an AlarmType to convert from.</param>
        /// <returns>A converted Garlavia.Melmedor.DataModel.AlarmSource.</returns>
        public static AlarmSourceType GetAlarmSource(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Unlike GetAlarmState, this switch does not throw on an unrecognised alarm type; it
            // returns NA instead.
            switch (value.AlarmType)
            {
                case Modbus.Garlavia.AS950.Enumerations.AlarmType.System:
                    return AlarmSourceType.System;
                case Modbus.Garlavia.AS950.Enumerations.AlarmType.Channel:
                    return AlarmSourceType.Channel;
                default:
                    return AlarmSourceType.NA;
            }
        }

				/// <summary>
				/// Converts the trigger type of a channel alarm from the alarm log to the Garlavia.Melmedor.DataModel.AlarmTriggerType.
				/// </summary>
				/// <param name="value">The alarm type as given by alarm log.</param>
				/// <returns>The related alarm trigger sub-type.</returns>
        public static AlarmTriggerType GetAlarmTriggerType(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // System alarms and any type other than Channel have no trigger sub-type and give NA.
            // Only channel alarms go on to read their configuration.
            switch (value.AlarmType)
            {
                case Modbus.Garlavia.AS950.Enumerations.AlarmType.System:
                    return AlarmTriggerType.NA;
                case Modbus.Garlavia.AS950.Enumerations.AlarmType.Channel:
                    // The as cast yields null both when GetAlarmConfiguration returns null and
                    // when it returns an object that is not an IChannelAlarm. In either case the
                    // method returns NA rather than throwing.
                    var channelAlarm = value.GetAlarmConfiguration() as Modbus.Garlavia.AS950.ProgramSettings.IChannelAlarm;
                    if (channelAlarm == null)
                    {
                        return AlarmTriggerType.NA;
                    }

                    // Each of the five channel trigger types maps to the data model member of the
                    // same name, e.g. HighHigh gives AlarmTriggerType.HighHigh. Any other trigger
                    // value throws, so an unlisted trigger fails while a missing configuration
                    // does not.
                    switch (channelAlarm.AlarmTriggerType)
                    {
                        case Modbus.Garlavia.AS950.Enumerations.ChannelAlarmTriggerType.InputOutOfRange:
                            return AlarmTriggerType.InputOutOfRange;
                        case Modbus.Garlavia.AS950.Enumerations.ChannelAlarmTriggerType.Low:
                            return AlarmTriggerType.Low;
                        case Modbus.Garlavia.AS950.Enumerations.ChannelAlarmTriggerType.High:
                            return AlarmTriggerType.High;
                        case Modbus.Garlavia.AS950.Enumerations.ChannelAlarmTriggerType.HighHigh:
                            return AlarmTriggerType.HighHigh;
                        case Modbus.Garlavia.AS950.Enumerations.ChannelAlarmTriggerType.LowLow:
                            return AlarmTriggerType.LowLow;
                        default:
                            throw new ArgumentOutOfRangeException("value", string.Format("Invalid AlarmTriggerType: {0}", channelAlarm.AlarmTriggerType));
                    }
                default:
                    return AlarmTriggerType.NA;
            }
        }

		/// <summary>
		/// Converts GetAlarmAssociation form the alarm log to it's matching Garlavia.Melmedor.DataModel.ChannelType or Garlavia.Melmedor.DataModel.DisplayVariableType
		/// </summary>
		/// <param name="value">Value from alarm log.</param>
		/// <returns>The matching converted alarm association.</returns>
		/// <exception cref="System.ArgumentException">
		/// Invalid SystemAlarm GetAlarmConfiguration()
		/// or
		/// Invalid ChannelAlarm GetChannelInfo().
		/// </exception>
		/// <exception cref="System.ArgumentNullException">value</exception>
		public static short? GetAlarmAssociation(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The number returned means something different in each branch. For a system alarm it
            // is a DisplayVariableType value, and for a channel alarm a ChannelType value. For any
            // other alarm type it is null, so a caller must check AlarmType before interpreting
            // the number.
            switch (value.AlarmType)
            {
                case Modbus.Garlavia.AS950.Enumerations.AlarmType.System:

                    // Here a system alarm whose configuration is not an ISystemAlarm throws
                    // ArgumentException. GetAlarmTriggerType instead answers NA for the matching
                    // channel case.
                    var systemAlarm = value.GetAlarmConfiguration() as Modbus.Garlavia.AS950.ProgramSettings.ISystemAlarm;
                    if(systemAlarm == null)
					{
						throw new ArgumentException("SystemAlarm: GetAlarmConfiguration() invalid.");
                    }

                    switch (systemAlarm.AlarmSource)
                    {
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.Total:
                            // Convert.ToInt16 receives the enum boxed and returns its underlying
                            // numeric value. It throws OverflowException only if that value lies
                            // outside the short range.
                            return Convert.ToInt16(DisplayVariableType.Total);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.CO:
                            return Convert.ToInt16(DisplayVariableType.CO);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.O2:
                            return Convert.ToInt16(DisplayVariableType.O2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.COO2:
                            return Convert.ToInt16(DisplayVariableType.COO2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.SO2:
                            return Convert.ToInt16(DisplayVariableType.SO2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.COSO2:
                            return Convert.ToInt16(DisplayVariableType.COSO2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NOX:
                            return Convert.ToInt16(DisplayVariableType.NOX);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NOXO2:
                            return Convert.ToInt16(DisplayVariableType.NOXO2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.COSO2O2:
                            return Convert.ToInt16(DisplayVariableType.COSO2O2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NOXSO2:
                            return Convert.ToInt16(DisplayVariableType.NOXSO2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.NOXSO2O2:
                            return Convert.ToInt16(DisplayVariableType.NOXSO2O2);
                        case Modbus.Garlavia.AS950.Enumerations.SystemAlarmSourceType.Efficiency:
                            return Convert.ToInt16(DisplayVariableType.Efficiency);
                        // A system source outside the twelve listed gives -1 rather than null or
                        // an exception. So -1 marks an unrecognised system source, while null
                        // means the alarm is neither a system nor a channel alarm.
                        default:
                            // ReSharper disable once RedundantCast
                            return (short)-1;
                    }

                case Modbus.Garlavia.AS950.Enumerations.AlarmType.Channel:
                    // A channel alarm must carry channel information; if it does not,
                    // ArgumentException is thrown. The two unit methods below keep the same rule.
                    var channelInfo = value.GetChannelInfo();
                    if (channelInfo == null)
                    {
                        throw new ArgumentException("ChannelAlarm: GetChannelInfo() invalid.");
                    }

                    // GetChannelType can itself throw ArgumentOutOfRangeException for a channel
                    // parameter it has no case for. The explicit cast then keeps the ChannelType's
                    // numeric value.
                    return (short)ChannelTypeConverters.GetChannelType(channelInfo);

                default:
                    // Alarm types that are neither System nor Channel have no association and
                    // return null.
                    return null;
            }
        }

				/// <summary>
				/// Get the base unit from the alarm log object.
				/// </summary>
				/// <param name="value">The alarm log object.</param>
				/// <returns>The converted base unit.</returns>
				/// <exception cref="System.ArgumentException">Invalid GetChannelInfo()</exception>
        public static MeasurementUnitType GetAlarmBaseUnit(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Only channel alarms have units here. A system alarm or any other type returns NA
            // without calling GetChannelInfo, so missing channel information matters only for
            // channel alarms.
            if (value.AlarmType == Modbus.Garlavia.AS950.Enumerations.AlarmType.Channel)
            {
                var channelInfo = value.GetChannelInfo();
				if (channelInfo == null)
				{
					throw new ArgumentException("ChannelAlarm: GetChannelInfo() invalid.");
				}

                // A base unit the converter does not recognise comes back as Invalid rather than
                // NA. This lets callers tell an unknown unit apart from an alarm that has no unit.
                return MeasurementUnitConverter.GetUnitType(channelInfo.BaseUnit);
            }

            return MeasurementUnitType.NA;
        }

				/// <summary>
				/// Get the user unit from the alarm log object
				/// </summary>
				/// <param name="value">The alarm log object</param>
				/// <returns>The converted user unit, or NA if not found.</returns>
				/// <exception cref="System.ArgumentException">Invalid GetChannelInfo()</exception>
        public static MeasurementUnitType GetAlarmUserUnit(Modbus.Garlavia.AS950.AlarmLog.IAlarmLogRecord value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Follows the same rules as GetAlarmBaseUnit, but converts the channel's UserUnit
            // instead of its BaseUnit.
            if (value.AlarmType == Modbus.Garlavia.AS950.Enumerations.AlarmType.Channel)
            {
                var channelInfo = value.GetChannelInfo();
				if (channelInfo == null)
				{
					throw new ArgumentException("ChannelAlarm: GetChannelInfo() invalid.");
				}

                return MeasurementUnitConverter.GetUnitType(channelInfo.UserUnit);
            }

			return MeasurementUnitType.NA;
        }
	}
}
