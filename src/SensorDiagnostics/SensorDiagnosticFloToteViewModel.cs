namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
using System;
using System.Globalization;
using Garlavia.Melmedor.Infrastructure.ExtensionMethods;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AS950.FileLog;
using PropertyChanged;

/// <summary>Used to define all the Flow Tote diagnostic information.</summary>
public class SensorDiagnosticFloToteViewModel : SensorDiagnosticViewModelBase
  {
  #region Fields

  /// <summary>Contains the input records.</summary>
  private IFileLogRecord diagRecord;

  #endregion Fields

  #region Properties

  /// <summary>Gets the sensor type as a text string.</summary>
  public string SensorTypeText
    {
    get { return AS950SensorTypes.GetName(SensorType.FloTote3); }
    }

  /// <summary>Gets the sensor port number (channel).</summary>
  public int? PortNumber
    {
    get
      {
      // Checking SensorDiagnosticData first also guards diagRecord, which is only used once
      // SensorDiagnosticData is set.
      if (this.SensorDiagnosticData != null
            && (this.diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel1 || this.diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel2))
        {
        // Only Channel1 and Channel2 give a port number; any other data source shows no port.
        return ((int)this.diagRecord.DataSource);
        }

      return null;
      }
    }

  /// <summary>Gets the record time (UTC).</summary>
  public DateTime? RecordTime
    {
    get { return this.SensorDiagnosticData == null ? (DateTime?)null : this.diagRecord.RecordTime; }
    }

  /// <summary>Gets the firmware version as a string.</summary>
  public string FirmwareVersion
    {
    get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.FirmwareVersion.ToString("F2", CultureInfo.CurrentUICulture); }
    }

  /// <summary>Gets the calibration date.</summary>
  public DateTime? CalibrationDate
    {
    get { return this.SensorDiagnosticData == null ? (DateTime?)null : this.SensorDiagnosticData.CalibrationTime; }
    }

  /// <summary>Gets the hardware version as a string.</summary>
  public string HardWareVersion
    {
    get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.HardwareVersion.ToString("F2", CultureInfo.CurrentUICulture); }
    }

  /// <summary>Gets the velocity (FPS).</summary>
  public float? VelocityFps
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Velocity; }
    }

  /// <summary>Gets the level (IN).</summary>
  public float? LevelIn
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Level; }
    }

  /// <summary>Gets the point velocity (FPS).</summary>
  public float? PointVelocityFps
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.PointVelocity; }
    }

  /// <summary>Gets the raw level (IN).</summary>
  public float? RawLevel
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.RawLevel; }
    }

  /// <summary>Gets the conductivity.</summary>
  public float? Conductivity
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Conductivity; }
    }

  /// <summary>Gets the temperature.</summary>
  public float? TemperatureC
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Temperature; }
    }

  /// <summary>Gets the flow (GPM).</summary>
  public float? FlowGpm
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Flow; }
    }

  /// <summary>Gets the diagnostic data body of the selected diagnostic record.</summary>
  private IFloTote3RecordBody SensorDiagnosticData { get; set; }

  #endregion Properties

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.SelectedDiagnosticRecord"/> property.</summary>
  protected override void SelectedDiagnosticRecordChanged()
    {
    try
      {
      // Determine if this view is the proper one to use.
      var isSelectedDiagnosticRecord = this.SelectedDiagnosticRecord != null && this.SelectedDiagnosticRecord.Sensor == Sensor.FloTote3;
      if (!isSelectedDiagnosticRecord)
        {
        this.SensorDiagnosticData = null;
        // The null argument refreshes every bound property; the finally block raises it again.
        this.OnPropertyChanged(null);
        return;
        }

      // Transfer values
      this.diagRecord = this.SelectedDiagnosticRecord.Data.FromXml<FileLogRecord>();
      // A body of another type gives null here, so the view shows empty fields rather than
      // throwing.
      this.SensorDiagnosticData = this.diagRecord.RecordBody as IFloTote3RecordBody;
        }
    catch
      {
      // A record that fails to parse clears the fields; diagRecord keeps its old value but is
      // never read while SensorDiagnosticData is null.
      this.SensorDiagnosticData = null;
      }
    finally
      {
      // Runs on every path, including the early return, so bindings always see the final state.
      this.OnPropertyChanged(null);
      }
    }

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.LevelUserUnit"/> property.</summary>
  protected override void LevelUnitChanged()
    {
    this.OnPropertyChanged("LevelIn");
    this.OnPropertyChanged("RawLevel");
    }

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.VelocityUserUnit"/> property.</summary>
  protected override void VelocityUnitChanged()
    {
    // These values are passed through unchanged; raising change notices lets the bindings
    // redisplay them in the new unit.
    this.OnPropertyChanged("VelocityFps");
    this.OnPropertyChanged("PointVelocityFps");
    }

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.FlowUserUnit"/> property.</summary>
  protected override void FlowUnitChanged()
    {
    this.OnPropertyChanged("FlowGpm");
    }

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.TemperatureUserUnit"/> property.</summary>
  protected override void TemperatureUnitChanged()
    {
    this.OnPropertyChanged("TemperatureC");
    }
  }
}
