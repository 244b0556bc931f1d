// Stand-in for the host program's data model enums (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.DataModel
{
    public enum InstrumentType
    {
        AS950 = 133
    }

    /// <summary>Numerically equal to the instrument's TimeZoneType.</summary>
    public enum TimeZoneType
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

    public enum LanguageType
    {
        enUS
    }

    public enum SampleType
    {
        Success,
        Failure
    }

    public enum AlarmStateType
    {
        Cleared,
        Active
    }

    public enum AlarmSourceType
    {
        NA,
        System,
        Channel
    }

    public enum AlarmTriggerType
    {
        NA,
        InputOutOfRange,
        Low,
        High,
        HighHigh,
        LowLow
    }

    public enum DisplayVariableType
    {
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
        Efficiency
    }

    /// <summary>
    /// Sensor values as stored in SensorDiagnosticRecord.Sensor and PortInformationRecord.ConnectedSensor.
    /// A file log record's module name shares the value of the sensor it names: FlowSonar = FloDar,
    /// LevelSonar = US9000, Velocity (Doppler) = AV9000, PressureTransducer = FloTote,
    /// MultipleElement (data concentrator) = pH.
    /// </summary>
    public enum SensorType
    {
        None = 0,
        DetectInProgress = 1,
        NotDetected = 2,
        OnboardLogger = 3,
        FloDarSensor = 4,
        FlowSonar = FloDarSensor,
        FloToteSensor = 5,
        PressureTransducer = FloToteSensor,
        AV9000Sensor = 6,
        Velocity = AV9000Sensor,
        US9000Sensor = 7,
        LevelSonar = US9000Sensor,
        SVSSensor = 8,
        pHSensor = 9,
        MultipleElement = pHSensor
    }

    public enum ChannelType
    {
        Total,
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
        GenericAnalog,
        SCADA,
        AverageTotal,
        AverageTotalWithO2,
        AverageCO,
        AverageCOWithO2,
        AverageSO2,
        AverageSO2WithO2,
        AverageNOX,
        AverageNOXWithO2,
        AverageEfficiency,
        AverageEfficiencyWithO2,
        AS950TotalChannel,
        AS950GenericAnalogChannel,
        AS950COChannel,
        AS950O2Channel,
        AS950NOChannel,
        AS950NO2Channel,
        AS950NOXChannel,
        AS950SO2Channel,
        AS950THCChannel,
        AS950NMHCChannel,
        AS950CH4Channel,
        AS950EfficiencyChannel,
        AS950VelocityChannel,
        AS950StackFlowChannel,
        AS950H2OChannel,
        AS950H2SChannel,
        AS950TRSChannel,
        AS950COO2Channel,
        AS950COSO2Channel,
        AS950NOXO2Channel,
        AS950COSO2O2Channel,
        AS950NOXSO2Channel,
        AS950NOXSO2O2Channel,
        AnalogAverageChannel,
        Ph,
        Distance
    }

    /// <summary>
    /// Units; the names the code uses for feet per second (fps, FeetPerSecond, FtSec, VelocityFt_s)
    /// are one unit and share a value.
    /// </summary>
    public enum MeasurementUnitType
    {
        Invalid = -1,
        NA = 0,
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
        mgNm3Dry,
        Inch,
        GallonsPerMinute,
        DegCelsius,
        FeetPerSecond = fps,
        FtSec = fps,
        VelocityFt_s = fps
    }
}

namespace Garlavia.Melmedor
{
    /// <summary>
    /// Host sensor values the FloDar, FloTote and pH panels compare SensorDiagnosticRecord.Sensor with.
    /// </summary>
    public static class Sensor
    {
        public const short FloDar = (short)DataModel.SensorType.FloDarSensor;
        public const short FloTote3 = (short)DataModel.SensorType.FloToteSensor;
        public const short Ph = (short)DataModel.SensorType.pHSensor;
    }
}
