// Stand-in for the maker's AS950 site file (Modbus.Garlavia.AS950); not the real one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Modbus.Garlavia.AS950.AlarmLog;
using Modbus.Garlavia.AS950.DataLog;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.EventLog;
using Modbus.Garlavia.AS950.FileLog;
using Modbus.Garlavia.AS950.InstrumentDescriptor;
using Modbus.Garlavia.AS950.ProgramSettings;
using Modbus.Garlavia.AS950.SampleLog;

namespace Modbus.Garlavia.AS950.SiteFile
{
    using GeneralSettings = Modbus.Garlavia.AS950.GeneralSettings.GeneralSettings;
    using InstrumentDescriptor = Modbus.Garlavia.AS950.InstrumentDescriptor.InstrumentDescriptor;
    using ProgramSettings = Modbus.Garlavia.AS950.ProgramSettings.ProgramSettings;

    public interface ISiteFile
    {
        IInstrumentDescriptor InstrumentDescriptor { get; }
        ProgramSettings ProgramSettings { get; }
        GeneralSettings GeneralSettings { get; }
        MfgSettings MfgSettings { get; }
        DataLogFile DataLog { get; }
        EventLogFile EventLog { get; }
        FileLogFile FileLog { get; }
        AlarmLogFile AlarmLog { get; }
        SampleLogFile SampleLog { get; }
        void LoadProgramSettings(Stream stream);
        void LoadGeneralSettings(Stream stream);
        void LoadMfgSettings(Stream stream);
        void LoadDataLog(Stream stream);
        void LoadEventLog(Stream stream);
        void LoadFileLog(Stream stream);
        void LoadAlarmLog(Stream stream);
        void LoadSampleLog(Stream stream);
        void SaveFile(string fileName);
        void CopyFrom(IInstrumentDescriptor instrumentDescriptor);
        IList<ILoggedChannelInformation> GetLoggedChannelInformation();
        void ExportData(TextWriter writer, string separator, string newLine, IEnumerable<Tuple<ChannelSourceType, ChannelType>> channels,
            DataUnitType unitType, CultureInfo culture, string dateTimeFormat, bool writeHeader);
    }

    /// <summary>
    /// Everything downloaded from one instrument. An .as9 file is "AS9F", a UInt16 layout version (1),
    /// then every section present, each in its own byte format (FileSection).
    /// </summary>
    public class SiteFile : ISiteFile
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("AS9F");

        /// <summary>English unit, metric unit, metric per English.</summary>
        private static readonly Tuple<UnitType, UnitType, double>[] Conversions =
        {
            Tuple.Create(UnitType.cfm, UnitType.Nm3hr, 1.699011),
            Tuple.Create(UnitType.inH2O, UnitType.kPa, 0.249089),
            Tuple.Create(UnitType.lbdscf, UnitType.mgdscm, 16018463.0),
            Tuple.Create(UnitType.lbdscfO2, UnitType.mgdscmO2, 16018463.0),
            Tuple.Create(UnitType.oz, UnitType.g, 28.349523)
        };

        public IInstrumentDescriptor InstrumentDescriptor { get; private set; }
        public ProgramSettings ProgramSettings { get; private set; }
        public GeneralSettings GeneralSettings { get; private set; }
        public MfgSettings MfgSettings { get; private set; }
        public DataLogFile DataLog { get; private set; }
        public EventLogFile EventLog { get; private set; }
        public FileLogFile FileLog { get; private set; }
        public AlarmLogFile AlarmLog { get; private set; }
        public SampleLogFile SampleLog { get; private set; }

        public void LoadInstrumentDescriptor(Stream stream)
        {
            InstrumentDescriptor = FileSection.Load<InstrumentDescriptor>(stream);
        }

        public void LoadProgramSettings(Stream stream)
        {
            ProgramSettings = FileSection.Load<ProgramSettings>(stream);
        }

        public void LoadGeneralSettings(Stream stream)
        {
            GeneralSettings = FileSection.Load<GeneralSettings>(stream);
        }

        public void LoadMfgSettings(Stream stream)
        {
            MfgSettings = FileSection.Load<MfgSettings>(stream);
        }

        public void LoadDataLog(Stream stream)
        {
            DataLog = FileSection.Load<DataLogFile>(stream);
        }

        public void LoadEventLog(Stream stream)
        {
            EventLog = FileSection.Load<EventLogFile>(stream);
        }

        public void LoadFileLog(Stream stream)
        {
            FileLog = FileSection.Load<FileLogFile>(stream);
        }

        public void LoadAlarmLog(Stream stream)
        {
            AlarmLog = FileSection.Load<AlarmLogFile>(stream);
        }

        public void LoadSampleLog(Stream stream)
        {
            SampleLog = FileSection.Load<SampleLogFile>(stream);
        }

        public void CopyFrom(IInstrumentDescriptor instrumentDescriptor)
        {
            var stream = new MemoryStream();
            instrumentDescriptor.SaveToStream(stream);
            stream.Position = 0;
            LoadInstrumentDescriptor(stream);
        }

        public void SaveFile(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                stream.Write(Magic, 0, Magic.Length);
                new BinaryWriter(stream).Write((ushort)1);
                var sections = new FileSection[]
                {
                    InstrumentDescriptor as FileSection, ProgramSettings, GeneralSettings, MfgSettings, DataLog, EventLog, FileLog, AlarmLog, SampleLog
                };
                foreach (var section in sections.Where(s => s != null))
                {
                    section.SaveToStream(stream);
                }
            }
        }

        public void LoadFile(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var reader = new BinaryReader(stream);
                if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic) || reader.ReadUInt16() != 1)
                {
                    throw new InvalidDataException(string.Format("'{0}' is not an AS950 site file.", fileName));
                }
                while (stream.Position < stream.Length)
                {
                    long start = stream.Position;
                    FileSectionType type;
                    FileSection.ReadHeader(reader, out type);
                    stream.Position = start;
                    switch (type)
                    {
                        case FileSectionType.InstDesc: LoadInstrumentDescriptor(stream); break;
                        case FileSectionType.ProgSett: LoadProgramSettings(stream); break;
                        case FileSectionType.GenSett: LoadGeneralSettings(stream); break;
                        case FileSectionType.MfgSett: LoadMfgSettings(stream); break;
                        case FileSectionType.DataLog: LoadDataLog(stream); break;
                        case FileSectionType.EventLog: LoadEventLog(stream); break;
                        case FileSectionType.FileLog: LoadFileLog(stream); break;
                        case FileSectionType.AlarmLog: LoadAlarmLog(stream); break;
                        case FileSectionType.SampleLog: LoadSampleLog(stream); break;
                        default: throw new InvalidDataException(string.Format("Unknown section {0} in '{1}'.", type, fileName));
                    }
                }
            }
        }

        /// <summary>A new list of the data log's channels (empty without a data log).</summary>
        public IList<ILoggedChannelInformation> GetLoggedChannelInformation()
        {
            return DataLog == null ? new List<ILoggedChannelInformation>() : DataLog.Channels.Cast<ILoggedChannelInformation>().ToList();
        }

        /// <summary>
        /// One row per record time: the time in dateTimeFormat, then each channel's value in metric
        /// units (empty where the channel has no record at that time). channels null = every channel
        /// with records. The header row (when asked for) names the time column and the channels.
        /// </summary>
        public void ExportData(TextWriter writer, string separator, string newLine, IEnumerable<Tuple<ChannelSourceType, ChannelType>> channels,
            DataUnitType unitType, CultureInfo culture, string dateTimeFormat, bool writeHeader)
        {
            if (DataLog == null)
            {
                return;
            }
            var exported = channels == null
                ? DataLog.Channels.Where(c => c.DataChannel.DataRecords.Count > 0).ToList()
                : channels.Select(t => DataLog.Channels.FirstOrDefault(c => c.ChannelSource == t.Item1 && c.ChannelParameter == t.Item2)).Where(c => c != null).ToList();
            var conversions = exported.Select(c => Conversions.FirstOrDefault(t => t.Item1 == c.BaseUnit) ?? Tuple.Create(c.BaseUnit, c.BaseUnit, 1.0)).ToList();
            if (writeHeader)
            {
                writer.Write("Time");
                for (int i = 0; i < exported.Count; i++)
                {
                    UnitType unit = conversions[i].Item2;
                    writer.Write(separator + exported[i].ChannelParameter + (unit > UnitType.PhPfDisplayType ? " (" + unit + ")" : string.Empty));
                }
                writer.Write(newLine);
            }
            var values = exported.Select(c => c.DataChannel.DataRecords.GroupBy(r => r.RecordTime).ToDictionary(g => g.Key, g => g.First().DataValue)).ToList();
            foreach (var time in values.SelectMany(v => v.Keys).Distinct().OrderBy(t => t))
            {
                writer.Write(time.ToString(dateTimeFormat, culture));
                for (int i = 0; i < exported.Count; i++)
                {
                    float value;
                    writer.Write(separator);
                    if (values[i].TryGetValue(time, out value))
                    {
                        writer.Write(((float)(value * conversions[i].Item3)).ToString(culture));
                    }
                }
                writer.Write(newLine);
            }
        }
    }
}
