// Stand-in for the maker's AS950 device library (Modbus.Garlavia.AS950): file log (sensor diagnostics); not the real one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AV9000.Diagnostics;

namespace Modbus.Garlavia.AS950.FileLog
{
    public interface IFileLogRecord
    {
        DateTime RecordTime { get; }
        ChannelSourceType DataSource { get; }
        FileLogRecordType RecordType { get; }
        FileLogRecordBody RecordBody { get; }
        string ToXml(IFormatProvider formatProvider);
    }

    public interface IFileLog
    {
        IEnumerable<IFileLogRecord> Records { get; }
    }

    [XmlInclude(typeof(Av9000RecordBody)), XmlInclude(typeof(FloDarRecordBody)), XmlInclude(typeof(FloTote3RecordBody)),
     XmlInclude(typeof(PhRecordBody)), XmlInclude(typeof(Us9000RecordBody))]
    public abstract class FileLogRecordBody
    {
    }

    /// <summary>A sensor diagnostic record; in the file log each record is stored as its XML.</summary>
    public class FileLogRecord : LogRecord, IFileLogRecord
    {
        public ChannelSourceType DataSource { get; set; }
        public FileLogRecordType RecordType { get; set; }
        public FileLogRecordBody RecordBody { get; set; }

        public string ToXml(IFormatProvider formatProvider)
        {
            var writer = new StringWriter(formatProvider);
            AS950ExtensionMethods.XmlSerializerOf<FileLogRecord>.Serializer.Serialize(writer, this);
            return writer.ToString();
        }

        protected override void WriteFields(BinaryWriter writer)
        {
            writer.Write(ToXml(CultureInfo.InvariantCulture));
        }

        protected override void ReadFields(BinaryReader reader)
        {
            var record = reader.ReadString().FromXml<FileLogRecord>();
            DataSource = record.DataSource;
            RecordType = record.RecordType;
            RecordBody = record.RecordBody;
        }
    }

    public class FileLogFile : RecordLog<FileLogRecord>, IFileLog
    {
        public FileLogFile() : base(FileSectionType.FileLog)
        {
        }

        IEnumerable<IFileLogRecord> IFileLog.Records
        {
            get { return Records; }
        }
    }

    public interface IAv9000RecordBody
    {
        float FirmwareVersion { get; }
        string SerialNumber { get; }
        float Level { get; }
        float Velocity { get; }
        float Flow { get; }
        float RawTemperature { get; }
        float RawGain { get; }
        float RawLevel { get; }
        float RawVelocity { get; }
        ushort MeasurementFlag { get; }
        int BestScale { get; }
        int Bins { get; }
        DiagFile DiagFile { get; }
    }

    public class Av9000RecordBody : FileLogRecordBody, IAv9000RecordBody
    {
        public float FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public float Level { get; set; }
        public float Velocity { get; set; }
        public float Flow { get; set; }
        public float RawTemperature { get; set; }
        public float RawGain { get; set; }
        public float RawLevel { get; set; }
        public float RawVelocity { get; set; }
        public ushort MeasurementFlag { get; set; }
        public int BestScale { get; set; }
        public int Bins { get; set; }
        public DiagFile DiagFile { get; set; }
    }

    public interface IFloDarRecordBody
    {
        float ApplicationFirmwareVersion { get; }
        float BootFirmwareVersion { get; }
        DateTime CalibrationTime { get; }
        float Velocity { get; }
        float Level { get; }
        float SurfaceVelocity { get; }
        float Distance { get; }
        float Pmr { get; }
        float MaximumDistance { get; }
        float Nos { get; }
        float MinimumDistance { get; }
        float Temperature { get; }
        ushort NumberOfDistanceReadings { get; }
        float SurchargeLevel { get; }
        float Flow { get; }
        int FFTLowIndex { get; }
        int FFTHighIndex { get; }
        List<float> FftData { get; }
    }

    public class FloDarRecordBody : FileLogRecordBody, IFloDarRecordBody
    {
        public float ApplicationFirmwareVersion { get; set; }
        public float BootFirmwareVersion { get; set; }
        public DateTime CalibrationTime { get; set; }
        public float Velocity { get; set; }
        public float Level { get; set; }
        public float SurfaceVelocity { get; set; }
        public float Distance { get; set; }
        public float Pmr { get; set; }
        public float MaximumDistance { get; set; }
        public float Nos { get; set; }
        public float MinimumDistance { get; set; }
        public float Temperature { get; set; }
        public ushort NumberOfDistanceReadings { get; set; }
        public float SurchargeLevel { get; set; }
        public float Flow { get; set; }
        public int FFTLowIndex { get; set; }
        public int FFTHighIndex { get; set; }
        public List<float> FftData { get; set; }
    }

    public interface IFloTote3RecordBody
    {
        float FirmwareVersion { get; }
        float HardwareVersion { get; }
        DateTime CalibrationTime { get; }
        float Velocity { get; }
        float Level { get; }
        float PointVelocity { get; }
        float RawLevel { get; }
        float Conductivity { get; }
        float Temperature { get; }
        float Flow { get; }
    }

    public class FloTote3RecordBody : FileLogRecordBody, IFloTote3RecordBody
    {
        public float FirmwareVersion { get; set; }
        public float HardwareVersion { get; set; }
        public DateTime CalibrationTime { get; set; }
        public float Velocity { get; set; }
        public float Level { get; set; }
        public float PointVelocity { get; set; }
        public float RawLevel { get; set; }
        public float Conductivity { get; set; }
        public float Temperature { get; set; }
        public float Flow { get; set; }
    }

    public interface IpHRecordBody
    {
        string SerialNumber { get; }
        float ApplicationFirmwareVersion { get; }
        float MeasuredpHValue { get; }
        float MeasuredTemperature { get; }
        float MeasuredpHVoltage { get; }
        ushort FilterSize { get; }
        float pHSlope { get; }
        float pHOffset { get; }
        float ActElectrodeResistance { get; }
        float StdElectrodeResistance { get; }
        uint RawSensorAdcCounts { get; }
        uint RawTemperatureAdcCounts { get; }
        PhMeasurementType MeasurementType { get; }
        PhBufferType BufferType { get; }
        PhElectrodeState ElectrodeState { get; }
        PhAcFrequency AcFrequency { get; }
        PhImpedanceStatus ImpedanceStatus { get; }
        DateTime LastCalibrationDate { get; }
        List<float> PHSubMeasurements { get; }
    }

    public class PhRecordBody : FileLogRecordBody, IpHRecordBody
    {
        public string SerialNumber { get; set; }
        public float ApplicationFirmwareVersion { get; set; }
        public float MeasuredpHValue { get; set; }
        public float MeasuredTemperature { get; set; }
        public float MeasuredpHVoltage { get; set; }
        public ushort FilterSize { get; set; }
        public float pHSlope { get; set; }
        public float pHOffset { get; set; }
        public float ActElectrodeResistance { get; set; }
        public float StdElectrodeResistance { get; set; }
        public uint RawSensorAdcCounts { get; set; }
        public uint RawTemperatureAdcCounts { get; set; }
        public PhMeasurementType MeasurementType { get; set; }
        public PhBufferType BufferType { get; set; }
        public PhElectrodeState ElectrodeState { get; set; }
        public PhAcFrequency AcFrequency { get; set; }
        public PhImpedanceStatus ImpedanceStatus { get; set; }
        public DateTime LastCalibrationDate { get; set; }
        public List<float> PHSubMeasurements { get; set; }
    }

    public interface IUs9000RecordBody
    {
        float FirmwareVersion { get; }
        float Velocity { get; }
        float Level { get; }
        float DistanceFiltered { get; }
        float ZeroLevelDistance { get; }
        float Temperature { get; }
        float Flow { get; }
        int NumberOfEchoLoss { get; }
        List<float> DistanceSubMeasurements { get; }
    }

    public class Us9000RecordBody : FileLogRecordBody, IUs9000RecordBody
    {
        public float FirmwareVersion { get; set; }
        public float Velocity { get; set; }
        public float Level { get; set; }
        public float DistanceFiltered { get; set; }
        public float ZeroLevelDistance { get; set; }
        public float Temperature { get; set; }
        public float Flow { get; set; }
        public int NumberOfEchoLoss { get; set; }
        public List<float> DistanceSubMeasurements { get; set; }
    }
}

namespace Modbus.Garlavia.AV9000.Diagnostics
{
    public enum eDataType
    {
        INT16,
        INT32,
        UINT16,
        UINT32,
        FLOAT32
    }

    public enum eWordWidth
    {
        WW16,
        WW32
    }

    /// <summary>One labelled series of sub-measurements; GetData gives the value as a number.</summary>
    public class MeasurementRecord
    {
        public MeasurementRecord()
        {
            Values = new List<double>();
        }

        public string Label { get; set; }
        public eDataType DataType { get; set; }
        public List<double> Values { get; set; }

        public int DataCount
        {
            get { return Values.Count; }
        }

        public double GetData(int index)
        {
            return Values[index];
        }
    }

    public class MeasurementData
    {
        public MeasurementData()
        {
            Records = new List<MeasurementRecord>();
        }

        public List<MeasurementRecord> Records { get; set; }

        public int MeasurementRecordCount
        {
            get { return Records.Count; }
        }

        public MeasurementRecord GetMeasurementRecord(int index)
        {
            return Records[index];
        }
    }

    /// <summary>An FFT spectrum: one amplitude per bin; bin Zero_Bin is zero Doppler shift.</summary>
    public class Spectrum
    {
        public Spectrum()
        {
            Data = new List<ulong>();
        }

        public List<ulong> Data { get; set; }
        public eWordWidth WordWidth { get; set; }
        public double dB_fs { get; set; }
        public double dB_For_Zero { get; set; }
        public int Zero_Bin { get; set; }
        public double Bin_Hz { get; set; }
        public double Bin_Fps { get; set; }

        public int Bins
        {
            get { return Data.Count; }
        }

        public ulong GetFFTDataRecord(int index)
        {
            return Data[index];
        }
    }

    public class StatRecord
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class StatisticData
    {
        public StatisticData()
        {
            DataList = new List<StatRecord>();
        }

        public List<StatRecord> DataList { get; set; }
    }

    /// <summary>The AV9000 diagnostic file: sub-measurements, one spectrum per FFT scale, statistics.</summary>
    public class DiagFile
    {
        public DiagFile()
        {
            MeasurementData = new MeasurementData();
            Spectra = new List<Spectrum>();
            StatisticData = new StatisticData();
        }

        public MeasurementData MeasurementData { get; set; }
        public List<Spectrum> Spectra { get; set; }
        public StatisticData StatisticData { get; set; }

        public int SpectrumCount
        {
            get { return Spectra.Count; }
        }

        public Spectrum GetSpectrum(int scale)
        {
            return Spectra[scale];
        }
    }
}
