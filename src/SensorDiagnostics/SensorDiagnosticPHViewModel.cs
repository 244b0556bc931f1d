namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Garlavia.Melmedor.DataModel;
  using Garlavia.Melmedor.Infrastructure.ExtensionMethods;
  using Garlavia.Melmedor.Infrastructure.ViewModels;
  using Modbus.Garlavia.AS950.Enumerations;
  using Modbus.Garlavia.AS950.ExtensionMethods;
  using Modbus.Garlavia.AS950.FileLog;
  using PropertyChanged;
  using ChannelType = Garlavia.Melmedor.DataModel.ChannelType;
  using SensorType = Modbus.Garlavia.AS950.Enumerations.SensorType;

/// <summary>Used to define all the pH diagnostic information.</summary>
public class SensorDiagnosticPHViewModel : SensorDiagnosticViewModelBase
    {
    #region Fields

    /// <summary>Contains the input records.</summary>
    private IFileLogRecord _diagRecord;

    private List<PHSubMeasurementRecord> _graphData;

    #endregion Fields

    #region Properties

    /// <summary>Gets the y axis title.</summary>
    public string YAxisTitle
    {
        get { return string.Format("{0}", ChannelType.Ph.GetShortName()); }
    }

    /// <summary>Gets the sensor type as a text string.</summary>
    public string SensorTypeText
        {
        get { return AS950SensorTypes.GetName(SensorType.Ph); }
        }

    /// <summary>Gets the sensor port number (channel).</summary>
    public int? PortNumber
        {
        get
            {
            // Unlike the flow views, this checks _diagRecord directly, because _diagRecord is
            // cleared when a non-pH record is selected.
            if (_diagRecord != null && (_diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel1 || _diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel2))
                {
                return (int) _diagRecord.DataSource;
                }

            return null;
            }
        }

    /// <summary>Gets the record time (UTC).</summary>
    public DateTime? RecordTime
        {
        // The time comes from the record header, so it still shows when the body is not a pH body.
        get { return _diagRecord == null ? (DateTime?)null : _diagRecord.RecordTime; }
        }

    /// <summary>Gets the serial number of the sensor.</summary>
    public string SerialNumber
        {
        get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.SerialNumber; }
        }

    /// <summary>Gets the firmware version as a string.</summary>
    public string FirmwareVersion
        {
        get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.ApplicationFirmwareVersion.ToString("F2", CultureInfo.CurrentUICulture); }
        }

    /// <summary>Gets the measured pH value.</summary>
    public float? MeasuredpHValue
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.MeasuredpHValue; }
        }

    /// <summary>Gets the measured temperature.</summary>
    public float? MeasuredTemperature
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.MeasuredTemperature; }
        }

    /// <summary>Gets the measured pH voltage.</summary>
    /// <value>
    /// millivolt.
    /// </value>
    public float? MeasuredpHVoltage
    {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.MeasuredpHVoltage; }
    }

    /// <summary>Gets the pH buffer size.</summary>
    public ushort? FilterSize
    {
        get { return this.SensorDiagnosticData == null ? (ushort?)null : this.SensorDiagnosticData.FilterSize; }
    }

    /// <summary>Gets the pH slope.</summary>
    public float? pHSlope
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.pHSlope; }
        }

    /// <summary>Gets the pH offset.</summary>
    public float? pHOffset
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.pHOffset; }
        }

    /// <summary>Gets the sensor electrode actual resistance.</summary>
    public float? ActElectrodeResistance
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.ActElectrodeResistance; }
        }

    /// <summary>Gets the sensor electrode manufacturer standard resistance.</summary>
    public float? StdElectrodeResistance
        {
        get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.StdElectrodeResistance; }
        }

    /// <summary>Gets the raw sensor analog-to-digital converter counts.</summary>
    public uint? RawSensorAdcCounts
        {
        get { return this.SensorDiagnosticData == null ? (uint?)null : this.SensorDiagnosticData.RawSensorAdcCounts; }
        }

    /// <summary>Gets the raw temperature analog-to-digital converter counts.</summary>
    public uint? RawTemperatureAdcCounts
        {
        get { return this.SensorDiagnosticData == null ? (uint?)null : this.SensorDiagnosticData.RawTemperatureAdcCounts; }
        }

    /// <summary>Gets the Type of measurement: pH or ORP.</summary>
    public string MeasurementType
        {
        get { return this.SensorDiagnosticData != null ? this.SensorDiagnosticData.MeasurementType.GetName(CultureInfo.CurrentUICulture) : string.Empty; }
        }

    /// <summary>Gets the Buffer Type currently in use: None, NIST 2.1, NIST 4.0, NIST 7.0, NIST 10.0, Mettler, WTW/Hanna, CDRI, JIS or MERCK Buffers.</summary>
    public string BufferType
        {
        get { return this.SensorDiagnosticData != null ? this.SensorDiagnosticData.BufferType.GetName(CultureInfo.CurrentUICulture) : string.Empty; }
        }

    /// <summary>Gets the State of the Glass Electrode: Potentiometric, Cracked Glass, Reference or At Risk.</summary>
    public string ElectrodeState
        {
        get { return this.SensorDiagnosticData != null ? this.SensorDiagnosticData.ElectrodeState.GetName(CultureInfo.CurrentUICulture) : string.Empty; }
        }

    /// <summary>Gets the State of the AC Frequency: Short Frequency, Long Frequency or All Frequency.</summary>
    public string AcFrequency
        {
        get { return this.SensorDiagnosticData != null ? this.SensorDiagnosticData.AcFrequency.GetName(CultureInfo.CurrentUICulture) : string.Empty; }
        }

    /// <summary>Gets the status of the current Impedance test</summary>
    public string ImpedanceStatus
        {
        get { return this.SensorDiagnosticData != null ? this.SensorDiagnosticData.ImpedanceStatus.GetName(CultureInfo.CurrentUICulture) : string.Empty; }
        }

    /// <summary>Gets the last calibration time.</summary>
    public DateTime? LastCalibrationTime
        {
        get { return this.SensorDiagnosticData == null ? (DateTime?)null : this.SensorDiagnosticData.LastCalibrationDate; }
        }

    /// <summary>Gets the diagnostic data body of the selected diagnostic record.</summary>
    private IpHRecordBody SensorDiagnosticData { get; set; }

    /// <summary>Gets the data points for the graph view.</summary>
    public List<PHSubMeasurementRecord> GraphData
        {
        get
            {
            return this._graphData;
            }

        set
            {
            this._graphData = value;
            // The axis limits are derived from GraphData, so their change notices are raised along
            // with the data itself.
            this.OnPropertyChanged("GraphMaxX");
            this.OnPropertyChanged("GraphMinY");
            this.OnPropertyChanged("GraphMaxY");
            this.OnPropertyChanged("GraphData");
            }
        }

        /// <summary>Gets the graph maximum x axis.</summary>
        public float GraphMaxX
        {
            // One x step per sub-measurement, numbered from 1; with no data the axis still spans 1
            // so it never has zero width.
            get { return this.GraphData != null ? this.GraphData.Count : 1; }
        }

        /// <summary>Gets the graph minimum y axis.</summary>
        public float GraphMinY
        {
            get
            {
                if (this.GraphData == null || this.GraphData.Count < 1)
                {
                    return 0;
                }

                // The y range is padded by 5 on each side and clamped at 0, so a minimum of 3.2
                // gives 0 and a minimum of 7.5 gives 2.
                var min = this.GraphData.Min(y => y.pHValue);
                if (min - 5 < 0)
                {
                    min = 0;
                }
                else
                {
                    min -= 5;
                }

                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, so 2.5 becomes 2.
                return Convert.ToInt32(min);
            }
        }

        /// <summary>Gets the graph maximum y axis.</summary>
        public float GraphMaxY
        {
            get
            {
                if (this.GraphData == null || this.GraphData.Count < 1)
                {
                    return 0;
                }

                // A maximum of 9.3 gives 14.3, which rounds to 14.
                return Convert.ToInt32(this.GraphData.Max(y => y.pHValue) + 5);
            }
        }

    #endregion Properties

    /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.SelectedDiagnosticRecord"/> property.</summary>
    protected override void SelectedDiagnosticRecordChanged()
        {
        try
            {
            // Determine if this view is the proper one to use.
            var isSelectedDiagnosticRecord = this.SelectedDiagnosticRecord != null && this.SelectedDiagnosticRecord.Sensor == Sensor.Ph;
            if (!isSelectedDiagnosticRecord)
                {
                _diagRecord = null;
                this.SensorDiagnosticData = null;
                // The GraphData setter already raises its own change notices; the finally block
                // then refreshes every other property.
                this.GraphData = null;
                return;
                }

            // Transfer values. Cleared first, so XML that fails to parse shows nothing of the
            // previous record.
            _diagRecord = null;
            _diagRecord = this.SelectedDiagnosticRecord.Data.FromXml<FileLogRecord>();
            this.SensorDiagnosticData = _diagRecord.RecordBody as IpHRecordBody;
            // Sub-measurements are numbered from 1 in their stored order and supply the x values
            // that GraphMaxX counts.
            var counter = 1;
            this.GraphData = this.SensorDiagnosticData.PHSubMeasurements.Select(rec => new PHSubMeasurementRecord(counter++, rec)).ToList();
            }
        catch
            {
            // _diagRecord is not cleared here, so the port and time still show when the XML parses
            // but the body is not a pH body.
            this.SensorDiagnosticData = null;
            this.GraphData = null;
            }
        finally
            {
            this.OnPropertyChanged(null);
            }
        }

    /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.LevelUserUnit"/> property.</summary>
    protected override void LevelUnitChanged()
        {
        }

    /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.VelocityUserUnit"/> property.</summary>
    protected override void VelocityUnitChanged()
        {
        }

    /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.FlowUserUnit"/> property.</summary>
    protected override void FlowUnitChanged()
        {
        }

    /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.TemperatureUserUnit"/> property.</summary>
    protected override void TemperatureUnitChanged()
        {
        // Only the temperature depends on a user unit here; the other unit handlers are empty on
        // purpose.
        this.OnPropertyChanged("MeasuredTemperature");
        }
    }
}
