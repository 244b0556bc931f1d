// Stand-in for the host program's data model records (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;

namespace Garlavia.Melmedor.DataModel
{
    /// <summary>
    /// One instrument site and everything loaded for it. Id is given by the repository.
    /// </summary>
    public class Site
    {
        public Int64 Id { get; set; }
        public String SiteId { get; set; }
        public String InstrumentSerialNumber { get; set; }
        public Int16 InstrumentTypeId { get; set; }
        public String InstrumentModel { get; set; }
        public Int16 IsRainSupported { get; set; }
        public String BootVersion { get; set; }
        public String FirmwareVersion { get; set; }
        public Int16 TimeZoneId { get; set; }
        public Int16 ModemTypeId { get; set; }
        public Double PercentDataLogUsed { get; set; }

        public ICollection<PortInformationRecord> Ports { get; } = new List<PortInformationRecord>();
        public ICollection<MeasurementDataRecord> MeasurementData { get; } = new List<MeasurementDataRecord>();
        public ICollection<ChannelPropertiesRecord> ChannelProperties { get; } = new List<ChannelPropertiesRecord>();
        public ICollection<EventLogRecord> EventLogData { get; } = new List<EventLogRecord>();
        public ICollection<AlarmLogRecord> AlarmLogData { get; } = new List<AlarmLogRecord>();
        public ICollection<SampleLogRecord> SampleLogData { get; } = new List<SampleLogRecord>();
        public ICollection<SensorDiagnosticRecord> SensorDiagnosticData { get; } = new List<SensorDiagnosticRecord>();
    }

    public class PortInformationRecord
    {
        public Byte PortNumber { get; set; }
        /// <summary>A SensorType value.</summary>
        public Int16 ConnectedSensor { get; set; }
    }

    public class MeasurementDataRecord
    {
        /// <summary>A ChannelType value.</summary>
        public Int16 ChannelTypeId { get; set; }
        public DateTime InstrumentTime { get; set; }
        public Double DataValue { get; set; }
    }

    public class ChannelPropertiesRecord
    {
        public Int16 ChannelTypeId { get; set; }
        /// <summary>A MeasurementUnitType value.</summary>
        public Int16 DisplayUnitId { get; set; }
    }

    public class EventLogRecord
    {
        public DateTime RecordTime { get; set; }
        public Int16 EventTypeId { get; set; }
        public String EventTypeText { get; set; }
        public Int16 LanguageId { get; set; }
        public String EventData1 { get; set; }
        public String EventData2 { get; set; }
        public Int32 Crc { get; set; }
    }

    public class AlarmLogRecord
    {
        public DateTime RecordTime { get; set; }
        public Int16 AlarmState { get; set; }
        public Int16 AlarmSource { get; set; }
        public Int16 AlarmTrigger { get; set; }
        /// <summary>A ChannelType for channel alarms, a DisplayVariableType for system alarms.</summary>
        public Int16? AlarmAssociation { get; set; }
        public Single? MeasurementValue { get; set; }
        public Int16? BaseUnitId { get; set; }
        public Int16? UserUnitId { get; set; }
        public Int32 Crc { get; set; }
    }

    public class SampleLogRecord
    {
        public DateTime RecordTime { get; set; }
        public Int16 SampleTypeId { get; set; }
        public String SampleTypeText { get; set; }
        public Int16 LanguageId { get; set; }
        public Int32 SampleNumber { get; set; }
        public Int16 BottleNumber { get; set; }
        public String CustomProgramName { get; set; }
        public UInt32 VolumeMl { get; set; }
        public Int32 Crc { get; set; }
    }

    /// <summary>
    /// One sensor diagnostic record: Data holds the instrument's record as XML.
    /// </summary>
    public class SensorDiagnosticRecord
    {
        public DateTime RecordTime { get; set; }
        /// <summary>An InstrumentType value.</summary>
        public Int16 InstrumentId { get; set; }
        /// <summary>A SensorType value.</summary>
        public Int16 Sensor { get; set; }
        public String Data { get; set; }
    }
}
