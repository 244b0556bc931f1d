// Stand-in for an AS950 sampler behind the device library (Modbus.Garlavia.AS950): a simulated instrument; not the real one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IODevice.IOSerial;
using Modbus.Garlavia.AS950.AlarmLog;
using Modbus.Garlavia.AS950.DataLog;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.EventLog;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AS950.FileLog;
using Modbus.Garlavia.AS950.ProgramSettings;
using Modbus.Garlavia.AS950.SampleLog;

namespace Modbus.Garlavia.AS950.Simulation
{
    using GeneralSettings = Modbus.Garlavia.AS950.GeneralSettings.GeneralSettings;
    using InstrumentDescriptor = Modbus.Garlavia.AS950.InstrumentDescriptor.InstrumentDescriptor;
    using ProgramSettings = Modbus.Garlavia.AS950.ProgramSettings.ProgramSettings;

    /// <summary>The calls a test can make fail (FailNext).</summary>
    public enum SimulatedOperation
    {
        ReadInstrumentDescriptor,
        ReadTime,
        ReadFile,
        WriteFile,
        RunProgramSequence
    }

    /// <summary>
    /// A simulated AS950 plugged in at a port name. It keeps its descriptor values, settings, clock and
    /// logs, and answers the master from them. Program sequences: 32779 file transfer mode (parameter 0
    /// all, 1 since the last download; result 1); clears 32775 data, 32792 alarm, 32780 event, 32782
    /// sample, 32783 file (sensor diagnostic) log and 32773 factory defaults: start with 44835 (result
    /// 2), poll with 0 (result 2 for ProgramSequencePolls polls, then 1 and the work is done); 32784
    /// reboot with 50132 (result 1). Another parameter gives result 3, an unknown code IllegalDataValue.
    /// A reboot drops the port for RebootDelay ms; afterwards the first DetectionReads descriptor reads
    /// report IdSnsrAbsent port sensors. A firmware image is accepted when its first line is
    /// "VERSION=x.yy" (invariant culture); the instrument then reboots into that version with factory
    /// default settings.
    /// </summary>
    public class SimulatedAS950
    {
        public const ushort AS950InstrumentId = 0x85;
        private const int DataLogCapacity = 2000;
        private const float BootFirmwareVersion = 1.05f;
        private const ushort GeneralSettingsVersion = 3;
        private const ushort ProgramTemplateVersion = 5;
        private const int RebootDelay = 2000;
        private const int DetectionReads = 3;
        private const int ProgramSequencePolls = 1;

        private static readonly Dictionary<string, SimulatedAS950> Plugged = new Dictionary<string, SimulatedAS950>();
        private static readonly object PluggedLock = new object();
        private static int _instrumentsMade;

        private readonly object _sync = new object();
        private readonly List<Tuple<SimulatedOperation, ModbusErrors.ModbusErrorCodes>> _failures = new List<Tuple<SimulatedOperation, ModbusErrors.ModbusErrorCodes>>();
        private readonly Dictionary<ushort, ushort> _sequenceFailures = new Dictionary<ushort, ushort>();
        private readonly Dictionary<FileType, DateTime> _lastDownloaded = new Dictionary<FileType, DateTime>();
        private bool _sinceLast;
        private ushort _sequenceCode;
        private int _pollsLeft;
        private ushort _sequenceResult;
        private Action _sequenceWork;
        private bool _rebootRequested;
        private float? _installedFirmwareVersion;
        private int _detectionReadsLeft;

        private SimulatedAS950(string portName)
        {
            PortName = portName;
            DeviceDescription = "Garlavia AS950 USB Serial Port";
            InstrumentId = AS950InstrumentId;
            SerialNumber = (95000000 + System.Threading.Interlocked.Increment(ref _instrumentsMade)).ToString(CultureInfo.InvariantCulture);
            ApplicationFirmwareVersion = 1.20f;
            MfgSettings = new MfgSettings { SerialNumber = SerialNumber };
            ConfigureSettings();
            FillLogs();
        }

        /// <summary>Raised after a port appears or disappears (plug, unplug, reboot).</summary>
        internal static event EventHandler PortsChanged;

        public string PortName { get; private set; }
        public string DeviceDescription { get; private set; }

        /// <summary>0x85 for an AS950; set another value for a wrong instrument.</summary>
        public ushort InstrumentId { get; set; }
        public string SerialNumber { get; set; }
        public float ApplicationFirmwareVersion { get; set; }
        public TimeSpan ClockOffset { get; set; }

        public GeneralSettings GeneralSettings { get; set; }
        public ProgramSettings ProgramSettings { get; set; }
        public MfgSettings MfgSettings { get; set; }
        public DataLogFile DataLog { get; private set; }
        public EventLogFile EventLog { get; private set; }
        public FileLogFile FileLog { get; private set; }
        public AlarmLogFile AlarmLog { get; private set; }
        public SampleLogFile SampleLog { get; private set; }

        public bool IsRebooting { get; private set; }
        public int RebootCount { get; private set; }

        public string SiteId
        {
            get { return GeneralSettings.SiteId; }
        }

        public DateTime Clock
        {
            get
            {
                var now = DateTime.Now + ClockOffset;
                return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            }
        }

        /// <summary>Ports that answer now (plugged and not rebooting), by name.</summary>
        internal static List<PortInfo> Ports
        {
            get
            {
                lock (PluggedLock)
                {
                    return Plugged.Values.Where(i => !i.IsRebooting).OrderBy(i => i.PortName)
                        .Select(i => new PortInfo(i.PortName, i.DeviceDescription, true)).ToList();
                }
            }
        }

        /// <summary>Plugs a new instrument in at the port; it holds a small set of records in every log.</summary>
        public static SimulatedAS950 Plug(string portName)
        {
            var instrument = new SimulatedAS950(portName);
            lock (PluggedLock)
            {
                if (Plugged.ContainsKey(portName))
                {
                    throw new InvalidOperationException(string.Format("An instrument is already plugged in at '{0}'.", portName));
                }
                Plugged.Add(portName, instrument);
            }
            RaisePortsChanged(instrument);
            return instrument;
        }

        public static void Unplug(string portName)
        {
            SimulatedAS950 instrument;
            lock (PluggedLock)
            {
                if (!Plugged.TryGetValue(portName, out instrument))
                {
                    return;
                }
                Plugged.Remove(portName);
            }
            RaisePortsChanged(instrument);
        }

        /// <summary>The instrument plugged in at the port, null when none is or it is rebooting.</summary>
        internal static SimulatedAS950 Responding(string portName)
        {
            lock (PluggedLock)
            {
                SimulatedAS950 instrument;
                return portName != null && Plugged.TryGetValue(portName, out instrument) && !instrument.IsRebooting ? instrument : null;
            }
        }

        /// <summary>The next count calls of the operation fail with the error.</summary>
        public void FailNext(int count, ModbusErrors.ModbusErrorCodes error, SimulatedOperation operation)
        {
            lock (_sync)
            {
                for (int i = 0; i < count; i++)
                {
                    _failures.Add(Tuple.Create(operation, error));
                }
            }
        }

        /// <summary>The next run of the sequence ends with this result and does nothing.</summary>
        public void FailProgramSequence(ushort programSequenceCode, ushort resultCode)
        {
            lock (_sync)
            {
                _sequenceFailures[programSequenceCode] = resultCode;
            }
        }

        /// <summary>The descriptor the instrument reports (without detection).</summary>
        public InstrumentDescriptor Descriptor()
        {
            lock (_sync)
            {
                return new InstrumentDescriptor
                {
                    InstrumentId = InstrumentId,
                    SiteId = GeneralSettings.SiteId,
                    SerialNumber = SerialNumber,
                    BootFirmwareVersion = BootFirmwareVersion,
                    ApplicationFirmwareVersion = ApplicationFirmwareVersion,
                    GeneralSettingsVersion = GeneralSettingsVersion,
                    ProgramTemplateVersion = ProgramTemplateVersion,
                    TimeZoneId = GeneralSettings.TimeZoneId,
                    DataLogPercentFull = (byte)Math.Min(100, DataLog.RecordCount * 100 / DataLogCapacity),
                    PortSensors = new List<SensorType> { SensorType.AV9000, SensorType.Us9000 }
                };
            }
        }

        /// <summary>
        /// Writes a download as the instrument does on a USB stick: stickRoot/AS950/serial/seconds/ with
        /// AS950INF.bin (descriptor, version byte 1, eight CRCs, CRC of the file) and the section files.
        /// Returns the download folder.
        /// </summary>
        public string ExportToUsb(string stickRoot, uint downloadSeconds)
        {
            string folder = Path.Combine(stickRoot, "AS950", SerialNumber, downloadSeconds.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(folder);
            var info = new MemoryStream();
            Descriptor().SaveToStream(info);
            lock (_sync)
            {
                var files = new[]
                {
                    Tuple.Create("ProgSett.bin", FileBytes(FileType.ProgramSettings)), Tuple.Create("GenSett.bin", FileBytes(FileType.GeneralSettings)),
                    Tuple.Create("MfrSett.bin", FileBytes(FileType.ManufacturerSettings)), Tuple.Create("DataLog.bin", FileBytes(FileType.DataLog)),
                    Tuple.Create("EventLog.bin", FileBytes(FileType.EventLog)), Tuple.Create("FileLog.bin", FileBytes(FileType.FileLog)),
                    Tuple.Create("AlarmLog.bin", FileBytes(FileType.AlarmLog)), Tuple.Create("SampLog.bin", FileBytes(FileType.SampleLog))
                };
                foreach (var file in files)
                {
                    File.WriteAllBytes(Path.Combine(folder, file.Item1), file.Item2);
                }
                info.WriteByte(1);
                info.WriteByte((byte)DataLog.LogInfoFullCrc);
                info.WriteByte((byte)(DataLog.LogInfoFullCrc >> 8));
                foreach (var crc in new[] { MfgSettings.BodyCrc, GeneralSettings.BodyCrc, FileLog.BodyCrc, ProgramSettings.BodyCrc, SampleLog.BodyCrc, AlarmLog.BodyCrc, EventLog.BodyCrc })
                {
                    WriteBigEndian(info, crc);
                }
            }
            WriteBigEndian(info, ModbusChecksum.CalculateCrc(info.ToArray()));
            File.WriteAllBytes(Path.Combine(folder, "AS950INF.bin"), info.ToArray());
            return folder;
        }

        internal ModbusErrors.ModbusErrorCodes Answer(SimulatedOperation operation, Func<SimulatedAS950, ModbusErrors.ModbusErrorCodes> answer)
        {
            ModbusErrors.ModbusErrorCodes result;
            bool reboot;
            lock (_sync)
            {
                if (IsRebooting)
                {
                    return ModbusErrors.ModbusErrorCodes.Timeout;
                }
                var failure = _failures.FirstOrDefault(f => f.Item1 == operation);
                if (failure != null)
                {
                    _failures.Remove(failure);
                    return failure.Item2;
                }
                result = answer(this);
                reboot = _rebootRequested;
                _rebootRequested = false;
            }
            if (reboot)
            {
                Reboot();
            }
            return result;
        }

        internal InstrumentDescriptor AnswerDescriptor()
        {
            var descriptor = Descriptor();
            if (_detectionReadsLeft > 0)
            {
                _detectionReadsLeft--;
                descriptor.PortSensors = descriptor.PortSensors.Select(s => SensorType.IdSnsrAbsent).ToList();
            }
            return descriptor;
        }

        internal ModbusErrors.ModbusErrorCodes AnswerReadFile(FileType fileType, out byte[] data)
        {
            data = null;
            var log = LogFile(fileType);
            DateTime last;
            if (log != null && _sinceLast && _lastDownloaded.TryGetValue(fileType, out last))
            {
                data = log.CopySince(last).ToBytes();
            }
            else if (fileType != FileType.Firmware && Enum.IsDefined(typeof(FileType), fileType))
            {
                data = FileBytes(fileType);
            }
            if (data == null)
            {
                return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
            }
            if (log != null)
            {
                _lastDownloaded[fileType] = log.NewestRecordTime;
            }
            return ModbusErrors.ModbusErrorCodes.NoErr;
        }

        /// <summary>Settings must be in the instrument's format version; logs cannot be written.</summary>
        internal ModbusErrors.ModbusErrorCodes AnswerWriteFile(FileType fileType, byte[] data)
        {
            try
            {
                switch (fileType)
                {
                    case FileType.ProgramSettings:
                        var programSettings = FileSection.Load<ProgramSettings>(new MemoryStream(data));
                        if (programSettings.FormatVersion != ProgramTemplateVersion)
                        {
                            return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
                        }
                        ProgramSettings = programSettings;
                        return ModbusErrors.ModbusErrorCodes.NoErr;
                    case FileType.GeneralSettings:
                        var generalSettings = FileSection.Load<GeneralSettings>(new MemoryStream(data));
                        if (generalSettings.FormatVersion != GeneralSettingsVersion)
                        {
                            return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
                        }
                        GeneralSettings = generalSettings;
                        return ModbusErrors.ModbusErrorCodes.NoErr;
                    case FileType.ManufacturerSettings:
                        MfgSettings = FileSection.Load<MfgSettings>(new MemoryStream(data));
                        return ModbusErrors.ModbusErrorCodes.NoErr;
                    case FileType.Firmware:
                        float? version = FirmwareVersionOf(data);
                        if (version == null)
                        {
                            return ModbusErrors.ModbusErrorCodes.FileXfrTxFail;
                        }
                        _installedFirmwareVersion = version;
                        _rebootRequested = true;
                        return ModbusErrors.ModbusErrorCodes.NoErr;
                    default:
                        return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is InvalidDataException)
                {
                    return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
                }
                throw;
            }
        }

        internal ModbusErrors.ModbusErrorCodes AnswerProgramSequence(ushort code, ushort parameter, out ushort result)
        {
            Action work;
            switch (code)
            {
                case 32779:
                    result = parameter > 1 ? (ushort)3 : SequenceResult(code);
                    if (result == 1)
                    {
                        _sinceLast = parameter == 1;
                    }
                    return ModbusErrors.ModbusErrorCodes.NoErr;
                case 32784:
                    result = parameter != 50132 ? (ushort)3 : SequenceResult(code);
                    _rebootRequested = result == 1;
                    return ModbusErrors.ModbusErrorCodes.NoErr;
                case 32775: work = DataLog.Clear; break;
                case 32792: work = AlarmLog.Clear; break;
                case 32780: work = EventLog.Clear; break;
                case 32782: work = SampleLog.Clear; break;
                case 32783: work = FileLog.Clear; break;
                case 32773: work = ResetSettings; break;
                default:
                    result = 0;
                    return ModbusErrors.ModbusErrorCodes.IllegalDataValue;
            }
            if (parameter == 44835)
            {
                _sequenceCode = code;
                _pollsLeft = ProgramSequencePolls;
                _sequenceResult = SequenceResult(code);
                _sequenceWork = _sequenceResult == 1 ? work : null;
                result = 2;
            }
            else if (parameter != 0)
            {
                result = 3;
            }
            else if (code != _sequenceCode)
            {
                result = 0;
            }
            else if (_pollsLeft > 0)
            {
                _pollsLeft--;
                result = 2;
            }
            else
            {
                if (_sequenceWork != null)
                {
                    _sequenceWork();
                    _sequenceWork = null;
                }
                result = _sequenceResult;
            }
            return ModbusErrors.ModbusErrorCodes.NoErr;
        }

        /// <summary>Drops the port now and brings it back after RebootDelay ms.</summary>
        private void Reboot()
        {
            lock (_sync)
            {
                IsRebooting = true;
                RebootCount++;
            }
            RaisePortsChanged(this);
            Task.Delay(Math.Max(0, RebootDelay)).ContinueWith(t =>
            {
                lock (_sync)
                {
                    if (_installedFirmwareVersion.HasValue)
                    {
                        ApplicationFirmwareVersion = _installedFirmwareVersion.Value;
                        _installedFirmwareVersion = null;
                        ResetSettings();
                    }
                    _detectionReadsLeft = DetectionReads;
                    IsRebooting = false;
                }
                RaisePortsChanged(this);
            });
        }

        private void ResetSettings()
        {
            ProgramSettings = new ProgramSettings();
            GeneralSettings = new GeneralSettings();
        }

        private static void RaisePortsChanged(SimulatedAS950 instrument)
        {
            var handler = PortsChanged;
            if (handler != null)
            {
                handler(instrument, EventArgs.Empty);
            }
        }

        private static void WriteBigEndian(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static float? FirmwareVersionOf(byte[] image)
        {
            int end = Array.IndexOf(image, (byte)'\n');
            string line = Encoding.ASCII.GetString(image, 0, end < 0 ? image.Length : end).Trim();
            float version;
            if (line.StartsWith("VERSION=", StringComparison.Ordinal)
                && float.TryParse(line.Substring(8), NumberStyles.Float, CultureInfo.InvariantCulture, out version))
            {
                return version;
            }
            return null;
        }

        private ushort SequenceResult(ushort code)
        {
            ushort result;
            if (_sequenceFailures.TryGetValue(code, out result))
            {
                _sequenceFailures.Remove(code);
                return result;
            }
            return 1;
        }

        private ILogFile LogFile(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.DataLog: return DataLog;
                case FileType.EventLog: return EventLog;
                case FileType.FileLog: return FileLog;
                case FileType.AlarmLog: return AlarmLog;
                case FileType.SampleLog: return SampleLog;
                default: return null;
            }
        }

        private byte[] FileBytes(FileType fileType)
        {
            var stream = new MemoryStream();
            switch (fileType)
            {
                case FileType.ProgramSettings: ProgramSettings.SaveToStream(stream, ProgramTemplateVersion); break;
                case FileType.GeneralSettings: GeneralSettings.SaveToStream(stream, GeneralSettingsVersion); break;
                case FileType.ManufacturerSettings: MfgSettings.SaveToStream(stream); break;
                default: ((FileSection)LogFile(fileType)).SaveToStream(stream); break;
            }
            return stream.ToArray();
        }

        /// <summary>The configured program: velocity and flow from port 1 (AV9000), level from port 2
        /// (US9000), analog input 1; four sampler alarms.</summary>
        private void ConfigureSettings()
        {
            GeneralSettings = new GeneralSettings { SiteId = "PLANT INLET", TimeZoneId = TimeZoneType.Mountain };
            ProgramSettings = new ProgramSettings();
            ProgramSettings.LogChannels[0] = new LogChannel { LogChannelSource = ChannelSourceType.Port1, LogChannelSensor = SensorType.AV9000, LogChannelParameter = ChannelType.Velocity, LogChannelUserUnit = UnitType.fps };
            ProgramSettings.LogChannels[1] = new LogChannel { LogChannelSource = ChannelSourceType.Port1, LogChannelSensor = SensorType.AV9000, LogChannelParameter = ChannelType.StackFlow, LogChannelUserUnit = UnitType.Nm3hr };
            ProgramSettings.LogChannels[2] = new LogChannel { LogChannelSource = ChannelSourceType.Port2, LogChannelSensor = SensorType.Us9000, LogChannelParameter = ChannelType.H2O, LogChannelUserUnit = UnitType.kPa };
            ProgramSettings.LogChannels[3] = new LogChannel { LogChannelSource = ChannelSourceType.AnalogInput, LogChannelSensor = SensorType.Analog_4to20_mA, LogChannelParameter = ChannelType.AnalogInput1, LogChannelUserUnit = UnitType.Unknown };
            var alarms = new[] { SystemAlarmSourceType.BottleChange, SystemAlarmSourceType.FullBottle, SystemAlarmSourceType.MissedSample, SystemAlarmSourceType.PumpFault };
            for (int i = 0; i < alarms.Length; i++)
            {
                ProgramSettings.SystemAlarms[i] = new SystemAlarm { AlarmSource = alarms[i] };
            }
        }

        /// <summary>Twelve hours of records before the time of plugging in.</summary>
        private void FillLogs()
        {
            DateTime now = Clock;
            DateTime end = now.AddMinutes(-(now.Minute % 15)).AddSeconds(-now.Second);
            DateTime start = end.AddHours(-12);
            DataLog = new DataLogFile();
            var baseValues = new[] { 1.5, 800.0, 12.0, 10.0 };
            foreach (var channel in ProgramSettings.LogChannels.Where(c => c.LogChannelSource != ChannelSourceType.NotUsed))
            {
                ChannelType parameter = channel.LogChannelParameter == ChannelType.AnalogInput1 ? ProgramSettings.AnalogInputSettings[0].ParameterType : channel.LogChannelParameter;
                var logged = new LoggedChannelInformation
                {
                    ChannelSource = channel.LogChannelSource,
                    ChannelParameter = parameter,
                    BaseUnit = parameter.GetBaseUnit(),
                    UserUnit = channel.LogChannelUserUnit
                };
                int index = DataLog.Channels.Count;
                for (int k = 0; k < 48; k++)
                {
                    double value = baseValues[index % baseValues.Length] * (1 + 0.25 * Math.Sin(k / 8.0 + index));
                    logged.DataChannel.DataRecords.Add(new DataRecord { RecordTime = start.AddMinutes(15 * (k + 1)), DataValue = (float)Math.Round(value, 3) });
                }
                DataLog.Channels.Add(logged);
            }

            EventLog = new EventLogFile();
            EventLog.Records.Add(new EventLogEntry { RecordTime = start, EventId = EventLogEntry.PowerUp });
            EventLog.Records.Add(new EventLogEntry { RecordTime = start.AddMinutes(1), EventId = EventLogEntry.ClockSet, Parameter1 = Y2KTime.SecondsFromTime(start.AddMinutes(-59)), Parameter2 = Y2KTime.SecondsFromTime(start.AddMinutes(1)) });
            EventLog.Records.Add(new EventLogEntry { RecordTime = start.AddMinutes(2), EventId = EventLogEntry.FirmwareUpdated, Parameter1 = 110, Parameter2 = (uint)Math.Round(ApplicationFirmwareVersion * 100) });
            EventLog.Records.Add(new EventLogEntry { RecordTime = start.AddMinutes(5), EventId = EventLogEntry.SettingsChanged });
            EventLog.Records.Add(new EventLogEntry { RecordTime = start.AddMinutes(6), EventId = EventLogEntry.ProgramStarted, Parameter1 = 1 });

            SampleLog = new SampleLogFile();
            for (uint n = 1; n <= 6; n++)
            {
                byte result = n == 4 ? SampleLogEntry.NoLiquid : SampleLogEntry.Success;
                SampleLog.Records.Add(new SampleLogEntry
                {
                    RecordTime = start.AddHours(n),
                    SampleNumber = n,
                    BottleNumber = (ushort)n,
                    CustomProgram = n <= 3 ? CustomProgramEnum.CustomProgramA : CustomProgramEnum.CustomProgramB,
                    VolumeMl = result == SampleLogEntry.Success ? 250u : 0u,
                    ResultCode = result
                });
            }

            AlarmLog = new AlarmLogFile();
            var channelInfo = DataLog.Channels[0];
            AlarmLog.Records.Add(new AlarmLogEntry { RecordTime = start.AddHours(3), AlarmType = AlarmType.System, AlarmStatus = AlarmStatusType.Active, SystemAlarmSource = SystemAlarmSourceType.BottleChange });
            AlarmLog.Records.Add(new AlarmLogEntry { RecordTime = start.AddHours(3).AddMinutes(5), AlarmType = AlarmType.System, AlarmStatus = AlarmStatusType.Cleared, SystemAlarmSource = SystemAlarmSourceType.BottleChange });
            AlarmLog.Records.Add(new AlarmLogEntry { RecordTime = start.AddHours(5), AlarmType = AlarmType.Channel, AlarmStatus = AlarmStatusType.Active, AlarmDataValue = 1.85f, TriggerType = ChannelAlarmTriggerType.High, Channel = channelInfo });
            AlarmLog.Records.Add(new AlarmLogEntry { RecordTime = start.AddHours(5).AddMinutes(30), AlarmType = AlarmType.Channel, AlarmStatus = AlarmStatusType.Cleared, AlarmDataValue = 1.6f, TriggerType = ChannelAlarmTriggerType.High, Channel = channelInfo });

            FileLog = new FileLogFile();
            FileLog.Records.Add(new FileLogRecord { RecordTime = start.AddHours(2), DataSource = ChannelSourceType.Port1, RecordType = FileLogRecordType.DopplerModuleRecord, RecordBody = Av9000Body() });
            FileLog.Records.Add(new FileLogRecord { RecordTime = start.AddHours(4), DataSource = ChannelSourceType.Channel2, RecordType = FileLogRecordType.FlowSonarModuleRecord, RecordBody = FloDarBody(start) });
            FileLog.Records.Add(new FileLogRecord { RecordTime = start.AddHours(6), DataSource = ChannelSourceType.Channel1, RecordType = FileLogRecordType.PressureTransducerModuleRecord, RecordBody = new FloTote3RecordBody { FirmwareVersion = 2.1f, HardwareVersion = 1.0f, CalibrationTime = start.AddDays(-30), Velocity = 1.42f, Level = 10.8f, PointVelocity = 1.61f, RawLevel = 10.93f, Conductivity = 512f, Temperature = 14.2f, Flow = 355f } });
            FileLog.Records.Add(new FileLogRecord { RecordTime = start.AddHours(8), DataSource = ChannelSourceType.Channel2, RecordType = FileLogRecordType.DataConcentratorModuleRecord, RecordBody = PhBody(start) });
            FileLog.Records.Add(new FileLogRecord { RecordTime = start.AddHours(10), DataSource = ChannelSourceType.External, RecordType = FileLogRecordType.LevelSonarModuleRecord, RecordBody = new Us9000RecordBody { FirmwareVersion = 1.3f, Velocity = 1.5f, Level = 12.1f, DistanceFiltered = 29.9f, ZeroLevelDistance = 42f, Temperature = 15.5f, Flow = 402f, NumberOfEchoLoss = 2, DistanceSubMeasurements = Series(16, 29.9, 0.2) } });
        }

        private static List<float> Series(int count, double level, double swing)
        {
            return Enumerable.Range(0, count).Select(i => (float)Math.Round(level + swing * Math.Sin(i), 3)).ToList();
        }

        private static Av9000RecordBody Av9000Body()
        {
            var diag = new AV9000.Diagnostics.DiagFile();
            diag.MeasurementData.Records.Add(new AV9000.Diagnostics.MeasurementRecord { Label = "Level ", DataType = AV9000.Diagnostics.eDataType.INT16, Values = Enumerable.Range(0, 8).Select(i => 1200.0 + 3 * i).ToList() });
            diag.MeasurementData.Records.Add(new AV9000.Diagnostics.MeasurementRecord { Label = "Velocity ", DataType = AV9000.Diagnostics.eDataType.FLOAT32, Values = Series(8, 1.5, 0.1).Select(v => (double)v).ToList() });
            diag.MeasurementData.Records.Add(new AV9000.Diagnostics.MeasurementRecord { Label = "Quality ", DataType = AV9000.Diagnostics.eDataType.UINT16, Values = Enumerable.Range(0, 8).Select(i => 80.0 + i).ToList() });
            for (int scale = 0; scale < 3; scale++)
            {
                int peak = 32 + 8 * (scale + 1);
                diag.Spectra.Add(new AV9000.Diagnostics.Spectrum
                {
                    Data = Enumerable.Range(0, 64).Select(i => (ulong)(300 + 60000 * Math.Exp(-(i - peak) * (i - peak) / 20.0))).ToList(),
                    WordWidth = scale == 0 ? AV9000.Diagnostics.eWordWidth.WW16 : AV9000.Diagnostics.eWordWidth.WW32,
                    dB_fs = -20,
                    dB_For_Zero = -96,
                    Zero_Bin = 32,
                    Bin_Hz = 15.625 * (scale + 1),
                    Bin_Fps = 0.0192 * (scale + 1)
                });
            }
            diag.StatisticData.DataList.Add(new AV9000.Diagnostics.StatRecord { Name = "Peak bin", Value = 40 });
            diag.StatisticData.DataList.Add(new AV9000.Diagnostics.StatRecord { Name = "Signal to noise (dB)", Value = 23.1 });
            return new Av9000RecordBody
            {
                FirmwareVersion = 3.02f, SerialNumber = "AV12345", Level = 12.2f, Velocity = 1.51f, Flow = 410f, RawTemperature = 15.1f,
                RawGain = 8f, RawLevel = 12.35f, RawVelocity = 1.49f, MeasurementFlag = 0x0011, BestScale = 1, Bins = 64, DiagFile = diag
            };
        }

        private static FloDarRecordBody FloDarBody(DateTime start)
        {
            return new FloDarRecordBody
            {
                ApplicationFirmwareVersion = 2.4f, BootFirmwareVersion = 1.1f, CalibrationTime = start.AddDays(-60), Velocity = 1.38f, Level = 11.6f,
                SurfaceVelocity = 1.55f, Distance = 30.4f, Pmr = 0.82f, MaximumDistance = 30.9f, Nos = 12f, MinimumDistance = 30.1f, Temperature = 16.3f,
                NumberOfDistanceReadings = 20, SurchargeLevel = 0f, Flow = 388f, FFTLowIndex = 30, FFTHighIndex = 70,
                FftData = Enumerable.Range(0, 128).Select(i => (float)Math.Round(Math.Exp(-(i - 50) * (i - 50) / 60.0), 4)).ToList()
            };
        }

        private static PhRecordBody PhBody(DateTime start)
        {
            return new PhRecordBody
            {
                SerialNumber = "PH00871", ApplicationFirmwareVersion = 1.12f, MeasuredpHValue = 7.12f, MeasuredTemperature = 14.8f, MeasuredpHVoltage = -0.0071f,
                FilterSize = 8, pHSlope = 58.9f, pHOffset = 0.02f, ActElectrodeResistance = 120f, StdElectrodeResistance = 15f, RawSensorAdcCounts = 32012,
                RawTemperatureAdcCounts = 20110, MeasurementType = PhMeasurementType.Ph, BufferType = PhBufferType.Nist7_0, ElectrodeState = PhElectrodeState.Potentiometric,
                AcFrequency = PhAcFrequency.AllFrequency, ImpedanceStatus = PhImpedanceStatus.Passed, LastCalibrationDate = start.AddDays(-14),
                PHSubMeasurements = Series(16, 7.12, 0.05)
            };
        }
    }
}
