// Stand-in for the maker's AS950 device library (Modbus.Garlavia.AS950): descriptor and settings; not the real one.
using System.Collections.Generic;
using System.IO;
using Modbus.Garlavia.AS950.Enumerations;

namespace Modbus.Garlavia.AS950.InstrumentDescriptor
{
    public interface IInstrumentDescriptor
    {
        ushort InstrumentId { get; }
        string SiteId { get; }
        string SerialNumber { get; }
        float BootFirmwareVersion { get; }
        float ApplicationFirmwareVersion { get; }
        TimeZoneType TimeZoneId { get; }
        byte DataLogPercentFull { get; }
        IList<SensorType> PortSensors { get; }
        void SaveToStream(Stream stream);
    }

    public class InstrumentDescriptor : FileSection, IInstrumentDescriptor
    {
        public InstrumentDescriptor() : base(FileSectionType.InstDesc, 1)
        {
            SiteId = string.Empty;
            SerialNumber = string.Empty;
            PortSensors = new List<SensorType>();
        }

        /// <summary>0x85 for an AS950.</summary>
        public ushort InstrumentId { get; set; }
        public string SiteId { get; set; }
        public string SerialNumber { get; set; }
        public float BootFirmwareVersion { get; set; }
        public float ApplicationFirmwareVersion { get; set; }
        public ushort GeneralSettingsVersion { get; set; }
        public ushort ProgramTemplateVersion { get; set; }
        public TimeZoneType TimeZoneId { get; set; }
        public byte DataLogPercentFull { get; set; }
        public IList<SensorType> PortSensors { get; set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(InstrumentId);
            writer.Write(SiteId);
            writer.Write(SerialNumber);
            writer.Write(BootFirmwareVersion);
            writer.Write(ApplicationFirmwareVersion);
            writer.Write(GeneralSettingsVersion);
            writer.Write(ProgramTemplateVersion);
            writer.Write((byte)TimeZoneId);
            writer.Write(DataLogPercentFull);
            writer.Write((byte)PortSensors.Count);
            foreach (var sensor in PortSensors)
            {
                writer.Write((short)sensor);
            }
        }

        protected override void ReadBody(BinaryReader reader)
        {
            InstrumentId = reader.ReadUInt16();
            SiteId = reader.ReadString();
            SerialNumber = reader.ReadString();
            BootFirmwareVersion = reader.ReadSingle();
            ApplicationFirmwareVersion = reader.ReadSingle();
            GeneralSettingsVersion = reader.ReadUInt16();
            ProgramTemplateVersion = reader.ReadUInt16();
            TimeZoneId = (TimeZoneType)reader.ReadByte();
            DataLogPercentFull = reader.ReadByte();
            PortSensors = new List<SensorType>();
            for (int count = reader.ReadByte(); count > 0; count--)
            {
                PortSensors.Add((SensorType)reader.ReadInt16());
            }
        }
    }
}

namespace Modbus.Garlavia.AS950.GeneralSettings
{
    /// <summary>The site id is stored as 16 characters padded with NUL.</summary>
    public class GeneralSettings : FileSection
    {
        public const int SiteIdLength = 16;

        public GeneralSettings() : base(FileSectionType.GenSett, 1)
        {
            SiteId = "AS950";
            TimeZoneId = TimeZoneType.Utc;
        }

        public string SiteId { get; set; }

        public TimeZoneType TimeZoneId { get; set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            string siteId = SiteId.Length > SiteIdLength ? SiteId.Substring(0, SiteIdLength) : SiteId;
            writer.Write(System.Text.Encoding.ASCII.GetBytes(siteId.PadRight(SiteIdLength, '\0')));
            writer.Write((byte)TimeZoneId);
        }

        protected override void ReadBody(BinaryReader reader)
        {
            SiteId = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(SiteIdLength)).TrimEnd('\0');
            TimeZoneId = (TimeZoneType)reader.ReadByte();
        }
    }
}

namespace Modbus.Garlavia.AS950.ProgramSettings
{
    public interface ILogChannel
    {
        ChannelSourceType LogChannelSource { get; }
        SensorType LogChannelSensor { get; }
        ChannelType LogChannelParameter { get; }
        UnitType LogChannelUserUnit { get; }
    }

    public interface ISystemAlarm
    {
        SystemAlarmSourceType AlarmSource { get; }
    }

    public interface IChannelAlarm
    {
        ChannelAlarmTriggerType AlarmTriggerType { get; }
    }

    public interface IProgramSettings
    {
        IList<ILogChannel> LogChannels { get; }
        IList<ISystemAlarm> SystemAlarms { get; }
        IList<AnalogInputSetting> AnalogInputSettings { get; }
    }

    public class LogChannel : ILogChannel
    {
        public ChannelSourceType LogChannelSource { get; set; }
        public SensorType LogChannelSensor { get; set; }
        public ChannelType LogChannelParameter { get; set; }
        public UnitType LogChannelUserUnit { get; set; }
    }

    public class SystemAlarm : ISystemAlarm
    {
        public SystemAlarmSourceType AlarmSource { get; set; }
    }

    public class ChannelAlarm : IChannelAlarm
    {
        public ChannelAlarmTriggerType AlarmTriggerType { get; set; }
    }

    public class AnalogInputSetting
    {
        public ChannelType ParameterType { get; set; }
    }

    /// <summary>16 log channels, 16 system alarms and 2 analog inputs. A new instance holds the factory
    /// defaults: no channel logged (source 255), no alarm assigned (255), analog inputs generic.</summary>
    public class ProgramSettings : FileSection, IProgramSettings
    {
        public const int LogChannelCount = 16;
        public const int SystemAlarmCount = 16;
        public const int AnalogInputCount = 2;

        public ProgramSettings() : base(FileSectionType.ProgSett, 1)
        {
            LogChannels = new List<ILogChannel>();
            SystemAlarms = new List<ISystemAlarm>();
            AnalogInputSettings = new List<AnalogInputSetting>();
            for (int i = 0; i < LogChannelCount; i++)
            {
                LogChannels.Add(new LogChannel { LogChannelSource = ChannelSourceType.NotUsed, LogChannelSensor = SensorType.NotDetected });
            }
            for (int i = 0; i < SystemAlarmCount; i++)
            {
                SystemAlarms.Add(new SystemAlarm { AlarmSource = SystemAlarmSourceType.NotAssigned });
            }
            for (int i = 0; i < AnalogInputCount; i++)
            {
                AnalogInputSettings.Add(new AnalogInputSetting { ParameterType = ChannelType.GenericAnalog });
            }
        }

        public IList<ILogChannel> LogChannels { get; private set; }
        public IList<ISystemAlarm> SystemAlarms { get; private set; }
        public IList<AnalogInputSetting> AnalogInputSettings { get; private set; }

        protected override void WriteBody(BinaryWriter writer)
        {
            foreach (var channel in LogChannels)
            {
                writer.Write((byte)channel.LogChannelSource);
                writer.Write((short)channel.LogChannelSensor);
                writer.Write((short)channel.LogChannelParameter);
                writer.Write((short)channel.LogChannelUserUnit);
            }
            foreach (var alarm in SystemAlarms)
            {
                writer.Write((byte)alarm.AlarmSource);
            }
            foreach (var input in AnalogInputSettings)
            {
                writer.Write((short)input.ParameterType);
            }
        }

        protected override void ReadBody(BinaryReader reader)
        {
            for (int i = 0; i < LogChannelCount; i++)
            {
                LogChannels[i] = new LogChannel
                {
                    LogChannelSource = (ChannelSourceType)reader.ReadByte(),
                    LogChannelSensor = (SensorType)reader.ReadInt16(),
                    LogChannelParameter = (ChannelType)reader.ReadInt16(),
                    LogChannelUserUnit = (UnitType)reader.ReadInt16()
                };
            }
            for (int i = 0; i < SystemAlarmCount; i++)
            {
                SystemAlarms[i] = new SystemAlarm { AlarmSource = (SystemAlarmSourceType)reader.ReadByte() };
            }
            for (int i = 0; i < AnalogInputCount; i++)
            {
                AnalogInputSettings[i] = new AnalogInputSetting { ParameterType = (ChannelType)reader.ReadInt16() };
            }
        }
    }
}
