// Stand-in for the maker's AS950 device library enumerations (Modbus.Garlavia.AS950); not the real one.
namespace Modbus.Garlavia.AS950.Enumerations
{
    /// <summary>File numbers of the AS950 file transfer protocol.</summary>
    public enum FileType : ushort
    {
        ProgramSettings = 1,
        GeneralSettings = 2,
        ManufacturerSettings = 3,
        DataLog = 4,
        EventLog = 5,
        FileLog = 6,
        AlarmLog = 7,
        SampleLog = 8,
        Firmware = 9
    }

    /// <summary>Sections of a site file; also the section tag in the stand-in's byte format.</summary>
    public enum FileSectionType : byte
    {
        InstDesc = 1,
        ProgSett,
        GenSett,
        MfgSett,
        DataLog,
        EventLog,
        FileLog,
        AlarmLog,
        SampleLog,
        RtData
    }

    public enum Registers : ushort
    {
        ControllerTime = 40001
    }

    /// <summary>
    /// None names the sampler itself and equals AS950. Names spelled two ways for one sensor share a value.
    /// </summary>
    public enum SensorType
    {
        None = 0,
        AS950 = None,
        DetectInProgress = 1,
        DetectionInProgress = DetectInProgress,
        NotDetected = 2,
        Logger = 3,
        FloDar = 4,
        FloTote = 5,
        FloTote3 = FloTote,
        AV9000 = 6,
        Av9000 = AV9000,
        AV9000_FloDar = AV9000,
        Us9000 = 7,
        US9000 = Us9000,
        Svs = 8,
        SVS = Svs,
        Ph = 9,
        UnknownSensor = 10,
        Io9000 = 11,
        Analog_4to20_mA = 12,
        IdSnsrAbsent = 13,
        NotSet = 255
    }

    /// <summary>Port1 and Channel1 (Port2 and Channel2) name the same sensor port. 255 = not used.</summary>
    public enum ChannelSourceType
    {
        AS950Channel = 0,
        Port1 = 1,
        Channel1 = Port1,
        Port2 = 2,
        Channel2 = Port2,
        External = 3,
        Internal = 4,
        AnalogInput = 5,
        DigitalInput = 6,
        AverageOfAll = 7,
        NotUsed = 255
    }

    public enum ChannelType
    {
        Unknown = 0,
        Total,
        SystemTotal,
        GenericAnalog,
        CO,
        O2,
        NO,
        NO2,
        NOX,
        SO2,
        THC,
        NMHC,
        CH4,
        Efficiency,
        Velocity,
        StackFlow,
        H2O,
        H2S,
        TRS,
        COO2,
        COSO2,
        NOXO2,
        COSO2O2,
        NOXSO2,
        NOXSO2O2,
        AnalogAverage,
        AnalogInput1,
        AnalogInput2
    }

    public enum UnitType
    {
        Invalid = -1,
        Unknown = 0,
        NA,
        PhPfDisplayType,
        ppmdb,
        ugm3db,
        ppmdbO2,
        mgm3db,
        lbdscf,
        ppmwb,
        mLL,
        ngm3db,
        ngm3dbO2,
        mgm3,
        gJ,
        mgm3db15O2,
        mgdscm,
        ugm3dbO2,
        NmLL,
        g,
        kPa,
        F,
        fps,
        ppb,
        E,
        oz,
        num,
        inH2O,
        AN,
        ppmw,
        lbdscfO2,
        mgdscmO2,
        Pa,
        Nm3hr,
        cfm,
        x,
        Mx,
        kx,
        mg_mDry,
        ug_mDry,
        ppmDry,
        mgNm3Dry
    }

    public enum MeasurementUnitType
    {
    }

    public enum DataUnitType
    {
        Metric
    }

    /// <summary>Numerically equal to Garlavia.Melmedor.DataModel.TimeZoneType.</summary>
    public enum TimeZoneType : byte
    {
        Utc = 0,
        Atlantic,
        Eastern,
        Central,
        Mountain,
        Pacific,
        Alaska,
        Hawaii
    }

    /// <summary>MeasurementAlarm is a channel (measurement) alarm and equals Channel.</summary>
    public enum AlarmType : byte
    {
        System = 1,
        Channel = 2,
        MeasurementAlarm = Channel
    }

    public enum AlarmStatusType : byte
    {
        Cleared = 0,
        Active = 1
    }

    public enum ChannelAlarmTriggerType : byte
    {
        InputOutOfRange,
        Low,
        High,
        HighHigh,
        LowLow
    }

    /// <summary>255 (NotAssigned) = not used.</summary>
    public enum SystemAlarmSourceType
    {
        SampleProgramStart = 0,
        SampleProgramEnd,
        BottleChange,
        PumpForward,
        PurgeReverse,
        SampleComplete,
        EntireSample,
        MissedSample,
        PurgeError,
        DistributorError,
        PumpFault,
        FullBottle,
        Total,
        CO,
        O2,
        COO2,
        SO2,
        COSO2,
        NOX,
        NOXO2,
        COSO2O2,
        NOXSO2,
        NOXSO2O2,
        Efficiency,
        NotAssigned = 255
    }

    /// <summary>Record types of the file log: FloDar = FlowSonar, US9000 = LevelSonar, AV9000 = Doppler,
    /// FloTote 3 = PressureTransducer, pH = DataConcentrator module.</summary>
    public enum FileLogRecordType : byte
    {
        FlowSonarModuleRecord = 1,
        LevelSonarModuleRecord,
        DopplerModuleRecord,
        PressureTransducerModuleRecord,
        DataConcentratorModuleRecord
    }

    public enum PhMeasurementType
    {
        Ph
    }

    public enum PhBufferType
    {
        Nist7_0
    }

    public enum PhElectrodeState
    {
        Potentiometric
    }

    public enum PhAcFrequency
    {
        AllFrequency
    }

    public enum PhImpedanceStatus
    {
        Passed
    }
}
