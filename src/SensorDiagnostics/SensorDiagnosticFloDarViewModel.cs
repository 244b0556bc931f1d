namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
using System;
using System.Collections.Generic;
using System.Globalization;
using Garlavia.Melmedor.Infrastructure.ExtensionMethods;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AS950.FileLog;
using PropertyChanged;

/// <summary>Used to define all the FloDar diagnostic information.</summary>
public class SensorDiagnosticFloDarViewModel : SensorDiagnosticViewModelBase
  {
  #region Fields

  /// <summary>Contains the input records.</summary>
  private IFileLogRecord _diagRecord;

  private readonly List<FFTDataRecord> _graphData = new List<FFTDataRecord>();

  #endregion Fields

  #region Properties

  /// <summary>Gets the sensor type as a text string.</summary>
  public string SensorTypeText
    {
    get { return AS950SensorTypes.GetName(SensorType.FloDar); }
    }

  /// <summary>Gets the sensor port number (channel).</summary>
  public int? PortNumber
    {
    get
      {
      // Checking SensorDiagnosticData first also guards _diagRecord, because SensorDiagnosticData
      // is only non-null after _diagRecord has been parsed.
      if (this.SensorDiagnosticData != null
            && (this._diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel1 || this._diagRecord.DataSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Channel2))
        {
        // Only Channel1 and Channel2 give a port number; any other data source shows no port.
        return ((int)this._diagRecord.DataSource);
        }

      return null;
      }
    }

  /// <summary>Gets the record time (UTC).</summary>
  public DateTime? RecordTime
    {
    get { return this.SensorDiagnosticData == null ? (DateTime?)null : this._diagRecord.RecordTime; }
    }

  /// <summary>Gets the firmware version as a string.</summary>
  public string FirmwareVersion
    {
    get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.ApplicationFirmwareVersion.ToString("F2", CultureInfo.CurrentUICulture); }
    }

  /// <summary>Gets the calibration date.</summary>
  public DateTime? CalibrationDate
    {
    get { return this.SensorDiagnosticData == null ? (DateTime?)null : this.SensorDiagnosticData.CalibrationTime; }
    }

  /// <summary>Gets the boot version as a string.</summary>
  public string BootVersion
    {
    get { return this.SensorDiagnosticData == null ? string.Empty : this.SensorDiagnosticData.BootFirmwareVersion.ToString("F2", CultureInfo.CurrentUICulture); }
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

  /// <summary>Gets the surface velocity (FPS).</summary>
  public float? SurfaceVelocityFps
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.SurfaceVelocity; }
    }

  /// <summary>Gets the distance (IN).</summary>
  public float? DistanceIn
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Distance; }
    }

  /// <summary>Gets the PMR.</summary>
  public float? PMR
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Pmr; }
    }

  /// <summary>Gets the maximum distance (IN).</summary>
  public float? MaxDistanceIn
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.MaximumDistance ; }
    }

  /// <summary>Gets the number of seconds.</summary>
  public float? NOS
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Nos; }
    }

  /// <summary>Gets the minimum distance (IN).</summary>
  public float? MinDistanceIn
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.MinimumDistance; }
    }

  /// <summary>Gets the temperature.</summary>
  public float? TemperatureC
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Temperature; }
    }

  /// <summary>Gets the distance reading count.</summary>
  public int? DistanceReadingCount
    {
    get { return this.SensorDiagnosticData == null ? (int?)null : (int)this.SensorDiagnosticData.NumberOfDistanceReadings; }
    }

  /// <summary>Gets the level setting at point of surcharge (IN).</summary>
  public float? SurchargeLevelIn
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.SurchargeLevel; }
    }

  /// <summary>Gets the flow rate (GPM).</summary>
  public float? FlowGpm
    {
    get { return this.SensorDiagnosticData == null ? (float?)null : this.SensorDiagnosticData.Flow; }
    }

  /// <summary>Gets the diagnostic data body of the selected diagnostic record.</summary>
  private IFloDarRecordBody SensorDiagnosticData { get; set; }

  /// <summary>Gets the data to use with the chart view.</summary>
  public List<FFTDataRecord> GraphData
    {
    get { return this._graphData; }
    }

  /// <summary>Gets the graph x max.</summary>
  public float GraphMaxX
    {
    // Fixed axis width; with 0.03 per FFT index, 21 covers indexes 0 through 700.
    get { return 21f; }
    }

  /// <summary>
  /// Gets or sets the graph minimum velocity selection.
  /// </summary>
  public float GraphMinVelocitySelection
    {
    get;
    private set;
    }

  /// <summary>
  /// Gets or sets the graph max velocity selection.
  /// </summary>
  public float GraphMaxVelocitySelection
    {
    get;
    private set;
    }

  #endregion Properties

  /// <summary>
  /// Converts the FFT index to velocity function.
  /// </summary>
  /// <param name="index">The index.</param>
  /// <returns></returns>
  private float FFTIndexToVelocityFps(int index)
    {
    // Each FFT bin is 0.03 FPS wide, so index 100 maps to 3.0 and index 700 to 21.0.
    return (float)(index * 0.03);
    }


  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.SelectedDiagnosticRecord"/> property.</summary>
  protected override void SelectedDiagnosticRecordChanged()
    {
    try
      {
      // Selections and chart data are reset first so a non-FloDar or unreadable record never
      // leaves the previous record's spectrum on screen.
      this.GraphMinVelocitySelection = 0;
      this.GraphMaxVelocitySelection = 0;

      this._graphData.Clear();

      // Determine if this view is the proper one to use.
      var isSelectedDiagnosticRecord = this.SelectedDiagnosticRecord != null && this.SelectedDiagnosticRecord.Sensor == Sensor.FloDar;
      if (!isSelectedDiagnosticRecord)
        {
        this.SensorDiagnosticData = null;
        this._graphData.Clear();
        // The null argument signals that every property changed, so all bound fields refresh to
        // their empty values.
        this.OnPropertyChanged(null);
        return;
        }

      // Transfer values
      this._diagRecord = this.SelectedDiagnosticRecord.Data.FromXml<FileLogRecord>();
      // If the body is not an IFloDarRecordBody, the cast gives null and the next line throws, so
      // the catch clears the display.
      this.SensorDiagnosticData = this._diagRecord.RecordBody as IFloDarRecordBody;
      // The low and high FFT indexes mark the selected velocity band, converted with the same 0.03
      // scale as the x axis.
      this.GraphMinVelocitySelection = FFTIndexToVelocityFps(this.SensorDiagnosticData.FFTLowIndex);
      this.GraphMaxVelocitySelection = FFTIndexToVelocityFps(this.SensorDiagnosticData.FFTHighIndex);

      var fftIndex = 0;
      foreach (var dataPoint in this.SensorDiagnosticData.FftData)
        {
        // The x value is the position in FftData, so the first point sits at 0 and each next point
        // is 0.03 FPS higher.
        var velocityFps = FFTIndexToVelocityFps(fftIndex++);
        // Each point stores the current velocity unit, so the points must be rebuilt whenever that
        // unit changes.
        this._graphData.Add(new FFTDataRecord(dataPoint, velocityFps, this.VelocityUserUnit));
        }
        }
    catch
      {
      // Cleanup on invalid record
      this.SensorDiagnosticData = null;
      // Any parse or cast failure leaves the view empty instead of half-filled with a mix of old
      // and new data.
      this._graphData.Clear();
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
    this.OnPropertyChanged("DistanceIn");
    this.OnPropertyChanged("LevelIn");
    this.OnPropertyChanged("MinDistanceIn");
    this.OnPropertyChanged("MaxDistanceIn");
    this.OnPropertyChanged("SurchargeLevelIn");
      }

  /// <summary>Handles changes to the <see cref="SensorDiagnosticViewModelBase.VelocityUserUnit"/> property.</summary>
  protected override void VelocityUnitChanged()
    {
    // Velocity is stored inside each chart point, so the whole record is reloaded to rebuild the
    // points in the new unit.
    this.SelectedDiagnosticRecordChanged();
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
