// Stand-in for the maker's AS950 device library (Modbus.Garlavia.AS950): instrument logs; not the real one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Modbus.Garlavia.AS950.Enumerations;

namespace Modbus.Garlavia.AS950
{
    /// <summary>What the instrument does with each of its logs.</summary>
    internal interface ILogFile
    {
        DateTime NewestRecordTime { get; }
        FileSection CopySince(DateTime after);
    }

    /// <summary>A log record: its time in Y2K seconds, then its fields. Crc is the CRC of those bytes.</summary>
    public abstract class LogRecord
    {
        public DateTime RecordTime { get; set; }

        public ushort Crc
        {
            get { return ModbusChecksum.CalculateCrc(ToBytes()); }
        }

        internal byte[] ToBytes()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Y2KTime.SecondsFromTime(RecordTime));
            WriteFields(writer);
            return stream.ToArray();
        }

        internal void FromBytes(byte[] bytes)
        {
            var reader = new BinaryReader(new MemoryStream(bytes));
            RecordTime = Y2KTime.TimeFromSeconds(reader.ReadUInt32());
            ReadFields(reader);
        }

        protected abstract void WriteFields(BinaryWriter writer);

        protected abstract void ReadFields(BinaryReader reader);
    }

    /// <summary>Body: record count (Int32), then each record as length (Int32) and bytes.</summary>
    public abstract class RecordLog<T> : FileSection, ILogFile where T : LogRecord, new()
    {
        protected RecordLog(FileSectionType sectionType) : base(sectionType, 1)
        {
            Records = new List<T>();
        }

        public List<T> Records { get; private set; }

        public int RecordCount
        {
            get { return Records.Count; }
        }

        DateTime ILogFile.NewestRecordTime
        {
            get { return Records.Select(r => r.RecordTime).DefaultIfEmpty().Max(); }
        }

        public void Clear()
        {
            Records.Clear();
        }

        FileSection ILogFile.CopySince(DateTime after)
        {
            var copy = (RecordLog<T>)MemberwiseClone();
            copy.Records = Records.Where(r => r.RecordTime > after).ToList();
            return copy;
        }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(Records.Count);
            foreach (var record in Records)
            {
                byte[] bytes = record.ToBytes();
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        protected override void ReadBody(BinaryReader reader)
        {
            Records = new List<T>();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                var record = new T();
                record.FromBytes(reader.ReadBytes(reader.ReadInt32()));
                Records.Add(record);
            }
        }
    }
}

namespace Modbus.Garlavia.AS950.DataLog
{
    public class DataRecord
    {
        public DateTime RecordTime { get; set; }
        public float DataValue { get; set; }
    }

    public class DataChannel
    {
        public DataChannel()
        {
            DataRecords = new List<DataRecord>();
        }

        public List<DataRecord> DataRecords { get; set; }
    }

    public interface ILoggedChannelInformation : IChannelInformation
    {
        DataChannel DataChannel { get; }
    }

    /// <summary>A logged channel; values are in BaseUnit.</summary>
    public class LoggedChannelInformation : ChannelInformation, ILoggedChannelInformation
    {
        public LoggedChannelInformation()
        {
            DataChannel = new DataChannel();
        }

        public DataChannel DataChannel { get; set; }
    }

    public interface IDataLog
    {
        DateTime GetDataStartTime();
        DateTime GetDataEndTime();
    }

    /// <summary>
    /// Body: channel count (Int32); per channel its information, record count (Int32) and records
    /// (Y2K seconds UInt32, value Single). LogInfoFullCrc is the CRC over the full body.
    /// </summary>
    public class DataLogFile : FileSection, IDataLog, ILogFile
    {
        public DataLogFile() : base(FileSectionType.DataLog, 1)
        {
            Channels = new List<LoggedChannelInformation>();
        }

        public IList<LoggedChannelInformation> Channels { get; private set; }

        public ushort LogInfoFullCrc
        {
            get { return BodyCrc; }
        }

        public int RecordCount
        {
            get { return Channels.Sum(c => c.DataChannel.DataRecords.Count); }
        }

        public DateTime NewestRecordTime
        {
            get { return GetDataEndTime(); }
        }

        /// <summary>DateTime.MinValue when the log holds no record.</summary>
        public DateTime GetDataStartTime()
        {
            return RecordTimes().Min();
        }

        public DateTime GetDataEndTime()
        {
            return RecordTimes().Max();
        }

        private IEnumerable<DateTime> RecordTimes()
        {
            return Channels.SelectMany(c => c.DataChannel.DataRecords).Select(r => r.RecordTime).DefaultIfEmpty();
        }

        public void Clear()
        {
            foreach (var channel in Channels)
            {
                channel.DataChannel.DataRecords.Clear();
            }
        }

        public FileSection CopySince(DateTime after)
        {
            var copy = Load<DataLogFile>(new MemoryStream(ToBytes()));
            foreach (var channel in copy.Channels)
            {
                channel.DataChannel.DataRecords.RemoveAll(r => r.RecordTime <= after);
            }
            return copy;
        }

        protected override void WriteBody(BinaryWriter writer)
        {
            writer.Write(Channels.Count);
            foreach (var channel in Channels)
            {
                channel.Write(writer);
                writer.Write(channel.DataChannel.DataRecords.Count);
                foreach (var record in channel.DataChannel.DataRecords)
                {
                    writer.Write(Y2KTime.SecondsFromTime(record.RecordTime));
                    writer.Write(record.DataValue);
                }
            }
        }

        protected override void ReadBody(BinaryReader reader)
        {
            Channels = new List<LoggedChannelInformation>();
            for (int channels = reader.ReadInt32(); channels > 0; channels--)
            {
                var channel = new LoggedChannelInformation();
                channel.Read(reader);
                for (int records = reader.ReadInt32(); records > 0; records--)
                {
                    channel.DataChannel.DataRecords.Add(new DataRecord { RecordTime = Y2KTime.TimeFromSeconds(reader.ReadUInt32()), DataValue = reader.ReadSingle() });
                }
                Channels.Add(channel);
            }
        }
    }
}

namespace Modbus.Garlavia.AS950.EventLog
{
    public interface IEventLog
    {
        IEnumerable<EventLogEntry> EventRecords { get; }
    }

    public class EventLogEntry : LogRecord
    {
        public const ushort PowerUp = 1, ProgramStarted = 3, SettingsChanged = 5, ClockSet = 6, FirmwareUpdated = 7;

        private static readonly string[] Texts =
        {
            "Unknown event", "Power up", "Power down", "Program started", "Program stopped",
            "Program settings changed", "Clock set", "Firmware updated"
        };

        public ushort EventId { get; set; }

        public uint Parameter1 { get; set; }

        public uint Parameter2 { get; set; }

        public string GetEventIdText()
        {
            return Texts[EventId < Texts.Length ? EventId : 0];
        }

        /// <summary>Clock set: old and new time; firmware updated: old and new version (hundredths);
        /// otherwise the numbers, empty when zero.</summary>
        public void GetFormattedParameterDataStrings(out string parameter1, out string parameter2)
        {
            switch (EventId)
            {
                case ClockSet:
                    parameter1 = Y2KTime.TimeFromSeconds(Parameter1).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    parameter2 = Y2KTime.TimeFromSeconds(Parameter2).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    break;
                case FirmwareUpdated:
                    parameter1 = (Parameter1 / 100f).ToString("F2", CultureInfo.InvariantCulture);
                    parameter2 = (Parameter2 / 100f).ToString("F2", CultureInfo.InvariantCulture);
                    break;
                default:
                    parameter1 = Parameter1 == 0 ? string.Empty : Parameter1.ToString(CultureInfo.InvariantCulture);
                    parameter2 = Parameter2 == 0 ? string.Empty : Parameter2.ToString(CultureInfo.InvariantCulture);
                    break;
            }
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(EventId);
            writer.Write(Parameter1);
            writer.Write(Parameter2);
        }

        protected override void ReadFields(BinaryReader reader)
        {
            EventId = reader.ReadUInt16();
            Parameter1 = reader.ReadUInt32();
            Parameter2 = reader.ReadUInt32();
        }
    }

    public class EventLogFile : RecordLog<EventLogEntry>, IEventLog
    {
        public EventLogFile() : base(FileSectionType.EventLog)
        {
        }

        public IEnumerable<EventLogEntry> EventRecords
        {
            get { return Records; }
        }
    }
}

namespace Modbus.Garlavia.AS950.AlarmLog
{
    using Modbus.Garlavia.AS950.ProgramSettings;

    public interface IAlarmLogRecord
    {
        DateTime RecordTime { get; }
        AlarmType AlarmType { get; }
        AlarmStatusType AlarmStatus { get; }
        float AlarmDataValue { get; }
        ushort Crc { get; }
        /// <summary>An ISystemAlarm for a system alarm, an IChannelAlarm for a channel alarm.</summary>
        object GetAlarmConfiguration();
        /// <summary>The alarm's channel; null for a system alarm.</summary>
        IChannelInformation GetChannelInfo();
    }

    public interface IAlarmLog
    {
        IEnumerable<IAlarmLogRecord> AlarmRecords { get; }
    }

    /// <summary>Holds the alarm's configuration as it was when the alarm was logged.</summary>
    public class AlarmLogEntry : LogRecord, IAlarmLogRecord
    {
        public AlarmLogEntry()
        {
            AlarmType = AlarmType.System;
            SystemAlarmSource = SystemAlarmSourceType.NotAssigned;
            Channel = new ChannelInformation { ChannelSource = ChannelSourceType.NotUsed };
        }

        public AlarmType AlarmType { get; set; }
        public AlarmStatusType AlarmStatus { get; set; }
        public float AlarmDataValue { get; set; }
        public SystemAlarmSourceType SystemAlarmSource { get; set; }
        public ChannelAlarmTriggerType TriggerType { get; set; }
        public ChannelInformation Channel { get; set; }

        public object GetAlarmConfiguration()
        {
            if (AlarmType == AlarmType.System)
            {
                return new SystemAlarm { AlarmSource = SystemAlarmSource };
            }
            return new ChannelAlarm { AlarmTriggerType = TriggerType };
        }

        public IChannelInformation GetChannelInfo()
        {
            return AlarmType == AlarmType.Channel ? Channel : null;
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write((byte)AlarmType);
            writer.Write((byte)AlarmStatus);
            writer.Write(AlarmDataValue);
            writer.Write((byte)SystemAlarmSource);
            writer.Write((byte)TriggerType);
            Channel.Write(writer);
        }

        protected override void ReadFields(BinaryReader reader)
        {
            AlarmType = (AlarmType)reader.ReadByte();
            AlarmStatus = (AlarmStatusType)reader.ReadByte();
            AlarmDataValue = reader.ReadSingle();
            SystemAlarmSource = (SystemAlarmSourceType)reader.ReadByte();
            TriggerType = (ChannelAlarmTriggerType)reader.ReadByte();
            Channel = new ChannelInformation();
            Channel.Read(reader);
        }
    }

    public class AlarmLogFile : RecordLog<AlarmLogEntry>, IAlarmLog
    {
        public AlarmLogFile() : base(FileSectionType.AlarmLog)
        {
        }

        public IEnumerable<IAlarmLogRecord> AlarmRecords
        {
            get { return Records; }
        }
    }
}

namespace Modbus.Garlavia.AS950.SampleLog
{
    public enum CustomProgramEnum : byte
    {
        CustomProgramA,
        CustomProgramB
    }

    public interface ISampleLog
    {
        IEnumerable<SampleLogEntry> SampleRecords { get; }
    }

    public class SampleLogEntry : LogRecord
    {
        public const byte Success = 0, NoLiquid = 1;

        private static readonly string[] Texts = { "Sample complete", "Missed sample: no liquid detected" };

        public uint SampleNumber { get; set; }
        public ushort BottleNumber { get; set; }
        public CustomProgramEnum CustomProgram { get; set; }
        public uint VolumeMl { get; set; }
        public byte ResultCode { get; set; }

        public bool SampleStatus
        {
            get { return ResultCode == Success; }
        }

        public string GetSampleResultText()
        {
            return ResultCode < Texts.Length ? Texts[ResultCode] : "Missed sample";
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(SampleNumber);
            writer.Write(BottleNumber);
            writer.Write((byte)CustomProgram);
            writer.Write(VolumeMl);
            writer.Write(ResultCode);
        }

        protected override void ReadFields(BinaryReader reader)
        {
            SampleNumber = reader.ReadUInt32();
            BottleNumber = reader.ReadUInt16();
            CustomProgram = (CustomProgramEnum)reader.ReadByte();
            VolumeMl = reader.ReadUInt32();
            ResultCode = reader.ReadByte();
        }
    }

    public class SampleLogFile : RecordLog<SampleLogEntry>, ISampleLog
    {
        public SampleLogFile() : base(FileSectionType.SampleLog)
        {
        }

        public IEnumerable<SampleLogEntry> SampleRecords
        {
            get { return Records; }
        }
    }
}
