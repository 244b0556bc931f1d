/*
 * Backs the AV9000 sensor diagnostics screen. When the base class reports a new selected
 * diagnostic record, SelectedDiagnosticRecordChanged parses the record's XML and builds a table of
 * sub-measurement rows as ExpandoObjects, then redraws the spectrum. The read-only getters expose
 * fields of the parsed record body and return null or empty text whenever nothing is loaded.
 * Changing any scale, axis or graph-type selection, or the velocity unit, goes through
 * UpdateGraph, which rebuilds the point list in AdjustFftData and then sets the axis titles.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using Garlavia.Melmedor.AS950;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.DataModel.Converters;
using Garlavia.Melmedor.Infrastructure.Drivers;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Infralution.Localization.Wpf;
using Microsoft.Practices.Prism.Commands;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AS950.FileLog;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class SensorDiagnosticAV9000ViewModel : SensorDiagnosticViewModelBase
    {
        /// <summary>
        /// Holds the parsed form of the selected record; it is null when nothing is selected, the
        /// sensor type does not match, or parsing failed.
        /// </summary>
        private IFileLogRecord _diagRecord;
        private string _yAxisTitle;
        private string _xAxisTitle;
        private AV9000Item _selectedScale;
        private AV9000Item _selectedYAxisOption;
        private AV9000Item _selectedXAxisOption;
        private double _xAxisMin;
        private double _xAxisMax;
        private AV9000Item _selectedGraphTypeOption;
        private IList<Point> _spectrumDisplayList;
        /// <summary>
        /// Starts as an empty list so bindings see no rows before any record loads.
        /// </summary>
        private List<ExpandoObject> _subMeasurements = new List<ExpandoObject>();
        private bool _isCopyToClipboardInProgress;
        private DelegateCommand _copyToClipboardCommand;

        /// <summary>
        /// Each option carries an integer Value that the rest of the class tests: the scale value
        /// is the index passed to GetSpectrum, X value 1 selects velocity and 0 frequency, and Y
        /// value 1 selects the log scale. The selection setters at the end each call UpdateGraph,
        /// which returns at once here because SensorDiagnosticData is still null; that early return
        /// is what lets FftScaleSelected be set while the axis selections are still null.
        /// </summary>
        public SensorDiagnosticAV9000ViewModel()
        {
            FftScaleOptions = new List<AV9000Item>
            {
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Scale3, 0),
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Scale4, 1),
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Scale5, 2)
            };
            GraphTypeOptions  = new List<AV9000Item>
            {
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_GraphTypeLine, 0),
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_GraphTypeBar, 1)
            };
            X_AxisOptions = new List<AV9000Item>
            {
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Hz, 0),
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_fps, 1)
            };
            Y_AxisOptions = new List<AV9000Item>
            {
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Linear, 0),
                new AV9000Item(Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Log, 1)
            };

            FftScaleSelected = FftScaleOptions[0];
            GraphTypeSelected = GraphTypeOptions[0];
            // Velocity, not frequency, is the default X axis.
            X_AxisSelected = X_AxisOptions[1];
            Y_AxisSelected = Y_AxisOptions[0];
            // This placeholder range stays in place until AdjustFftData replaces it with the first
            // and last x values of a spectrum.
            X_AxisMin = 0.0;
            X_AxisMax = 1.0;
        }

        public string SensorTypeText
        {
            get { return AS950SensorTypes.GetName(Modbus.Garlavia.AS950.Enumerations.SensorType.AV9000_FloDar); }
        }
        public int? PortNumber
        {
            get
            {
                // Only Port1 and Port2 yield a number; any other data source, or no record, gives
                // null.
                if (_diagRecord != null)
                {
                    var channelSource = _diagRecord.DataSource;
                    if (channelSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Port1 || channelSource == Modbus.Garlavia.AS950.Enumerations.ChannelSourceType.Port2)
                    {
                        return (int)channelSource;
                    }
                }
                return null;
            }
        }
        public DateTime? RecordTime
        {
            // The time comes from the parsed log record, not from the selected diagnostic record.
            get { return _diagRecord == null ? (DateTime?)null : _diagRecord.RecordTime; }
        }
        public string FirmwareVersion
        {
            // Formats with two decimal places in the current UI culture, so a version of 1.5 shows
            // as 1.50.
            get { return SensorDiagnosticData == null ? string.Empty : SensorDiagnosticData.FirmwareVersion.ToString("F2", System.Globalization.CultureInfo.CurrentUICulture); }
        }
        public float? LevelIn
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.Level; }
        }
        public float? VelocityFps
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.Velocity; }
        }
        public float? FlowGpm
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.Flow; }
        }
        public float? TemperatureC
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.RawTemperature; }
        }
        public float? Gain
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.RawGain; }
        }
        public string MeasurementFlag
        {
            // Shows the flag in uppercase hexadecimal after a localized prefix, so a flag of 26
            // renders as the prefix followed by 1A.
            get { return SensorDiagnosticData == null ? string.Empty : string.Format("{0}{1}", Resources.AS950_SensorDiagnostics_AV9000ViewModel_Hex, SensorDiagnosticData.MeasurementFlag.ToString("X", CultureManager.UICulture)); }
        }
        public float? RawLevel
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.RawLevel; }
        }
        public float? RawVelocity
        {
            get { return SensorDiagnosticData == null ? (float?)null : SensorDiagnosticData.RawVelocity; }
        }
        public string SerialNumber
        {
            get { return SensorDiagnosticData == null ? string.Empty : SensorDiagnosticData.SerialNumber; }
        }
        public int? BestScale
        {
            get { return SensorDiagnosticData == null ? (int?)null : (int)SensorDiagnosticData.BestScale; }
        }
        public int? QualityParam
        {
            get { return SensorDiagnosticData == null ? (int?)null : (int)SensorDiagnosticData.Bins; }
        }
        public IList<Modbus.Garlavia.AV9000.Diagnostics.StatRecord> SpectrumStatistics
        {
            // Returns a fresh empty list rather than null when no data is loaded, so a bound grid
            // simply shows no rows.
            get { return SensorDiagnosticData != null ? SensorDiagnosticData.DiagFile.StatisticData.DataList : new List<Modbus.Garlavia.AV9000.Diagnostics.StatRecord>(); }
        }

        public string YAxisTitle
        {
            get { return _yAxisTitle; }
            set
            {
                _yAxisTitle = value;
                OnPropertyChanged("YAxisTitle");
            }
        }

        public string XAxisTitle
        {
            get { return _xAxisTitle; }
            set
            {
                _xAxisTitle = value;
                OnPropertyChanged("XAxisTitle");
            }
        }

        public List<ExpandoObject> SubMeasurements
        {
            get { return _subMeasurements; }
            set
            {
                _subMeasurements = value;
                OnPropertyChanged("SubMeasurements");
            }
        }

        public IList<AV9000Item> FftScaleOptions { get; set; }

        public AV9000Item FftScaleSelected
        {
            get { return _selectedScale; }
            set
            {
                // The reference check skips the redraw when the same item is assigned again; every
                // real change redraws through UpdateGraph.
                if (ReferenceEquals(_selectedScale, value)) return;
                _selectedScale = value;
                OnPropertyChanged("FftScaleSelected");
                UpdateGraph();
            }
        }

        public IList<AV9000Item> Y_AxisOptions { get; set; }

        public AV9000Item Y_AxisSelected
        {
            get { return _selectedYAxisOption; }
            set
            {
                // Switching between linear and log rebuilds every point, because the y values are
                // computed per selection.
                if (ReferenceEquals(_selectedYAxisOption, value)) return;
                _selectedYAxisOption = value;
                OnPropertyChanged("Y_AxisSelected");
                UpdateGraph();
            }
        }

        public IList<AV9000Item> X_AxisOptions { get; set; }

        public AV9000Item X_AxisSelected
        {
            get { return _selectedXAxisOption; }
            set
            {
                if (ReferenceEquals(_selectedXAxisOption, value)) return;
                _selectedXAxisOption = value;
                OnPropertyChanged("X_AxisSelected");
                UpdateGraph();
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises a notification, including each redraw
        /// in AdjustFftData.
        /// </summary>
        public double X_AxisMin
        {
            get { return _xAxisMin; }
            set
            {
                _xAxisMin = value;
                OnPropertyChanged("X_AxisMin");
            }
        }

        public double X_AxisMax
        {
            get { return _xAxisMax; }
            set
            {
                _xAxisMax = value;
                OnPropertyChanged("X_AxisMax");
            }
        }

        public IList<AV9000Item> GraphTypeOptions { get; set; }

        public AV9000Item GraphTypeSelected
        {
            get { return _selectedGraphTypeOption; }
            set
            {
                if (ReferenceEquals(_selectedGraphTypeOption, value)) return;
                _selectedGraphTypeOption = value;
                OnPropertyChanged("GraphTypeSelected");
                UpdateGraph();
            }
        }

        public IList<Point> SpectrumDisplayData
        {
            get { return _spectrumDisplayList; }
            set
            {
                // Assigning the same list instance again raises no notification.
                if (ReferenceEquals(_spectrumDisplayList, value)) return;
                _spectrumDisplayList = value;
                OnPropertyChanged("SpectrumDisplayData");
            }
        }

        /// <summary>
        /// Set and cleared only in SelectedDiagnosticRecordChanged; every getter and UpdateGraph
        /// check it for null first.
        /// </summary>
        private IAv9000RecordBody SensorDiagnosticData { get; set; }

        public bool IsCopyToClipboardInProgress
        {
            get { return _isCopyToClipboardInProgress; }
            set
            {
                if (_isCopyToClipboardInProgress == value) return;
                _isCopyToClipboardInProgress = value;
                // CanExecuteChanged is raised before the property notification so controls bound
                // to the command re-query CopyToClipboardCanExecute with the new flag.
                CopyToClipboardCommand.RaiseCanExecuteChanged();
                OnPropertyChanged("IsCopyToClipboardInProgress");
            }
        }

        public DelegateCommand CopyToClipboardCommand
        {
            get
            {
                // The command is created on first access and then reused, so
                // RaiseCanExecuteChanged in the flag setter reaches the same instance the view
                // bound to.
                return _copyToClipboardCommand ??
                       (_copyToClipboardCommand =
                        new DelegateCommand(CopyToClipboard, CopyToClipboardCanExecute));
            }
        }

        private bool CopyToClipboardCanExecute()
        {
            return !IsCopyToClipboardInProgress;
        }

        private void CopyToClipboard()
        {
            // Setting the flag disables the command through CopyToClipboardCanExecute for as long
            // as it stays true.
            IsCopyToClipboardInProgress = true;
        }

        /// <summary>
        /// Runs when the base class reports a change to SelectedDiagnosticRecord. A null or
        /// non-AV9000 record clears all state; otherwise the XML is parsed and turned into rows,
        /// and any exception on the way is caught and clears the same state. The finally block
        /// raises a change for every property in each case, including after the early return.
        /// </summary>
        protected override void SelectedDiagnosticRecordChanged()
        {
            try
            {
                bool isAv9000 = false;
                if (SelectedDiagnosticRecord != null)
                {
                    // AV9000Sensor is the only value treated as this sensor here.
                    isAv9000 = (SelectedDiagnosticRecord.Sensor == (int)SensorType.AV9000Sensor);
                }

                if (isAv9000 == false)
                {
                    _diagRecord = null;
                    SensorDiagnosticData = null;
                    SubMeasurements = new List<ExpandoObject>();
                    SpectrumDisplayData = null;
                    // A null property name tells WPF bindings that every property changed, so all
                    // getters are read again.
                    OnPropertyChanged(null);
                    return;
                }

                // If the record body is not an IAv9000RecordBody, the cast gives null and the
                // first loop throws, which lands in the catch.
                _diagRecord = SelectedDiagnosticRecord.Data.FromXml<FileLogRecord>();
                SensorDiagnosticData = _diagRecord.RecordBody as IAv9000RecordBody;

                // Loop through measurement data to create expando objects for it
                var subMeasList = new List<ExpandoObject>();
                // maxDataCount sets the row count; records with 12, 12 and 4 values give 12 rows,
                // and the 4-value record fills only rows 1 to 4, so the other rows lack that
                // column.
                int maxDataCount = 0;
                for (int i = 0; i < SensorDiagnosticData.DiagFile.MeasurementData.MeasurementRecordCount; i++)
                {
                    // keep track of the count with the most items; usually it's channel 1 and channel 2
                    var count = SensorDiagnosticData.DiagFile.MeasurementData.GetMeasurementRecord(i).DataCount;
                    if (maxDataCount < count)
                    {
                        maxDataCount = count;
                    }
                }

                // create one row per data index
                for (int i = 0; i < maxDataCount; i++)
                {
                    dynamic subMeasEntry = new ExpandoObject();
                    // Line is a one-based row label, so index 0 is shown as 1.
                    subMeasEntry.Line = (i + 1).ToString("0", CultureManager.UICulture);
                    subMeasList.Add(subMeasEntry);
                }

                // populate the submeasurement fields
                for (int i = 0; i < SensorDiagnosticData.DiagFile.MeasurementData.MeasurementRecordCount; i++)
                {
                    var measRecord = SensorDiagnosticData.DiagFile.MeasurementData.GetMeasurementRecord(i);
                    var drDataType = measRecord.DataType;
                    for (int j = 0; j < measRecord.DataCount; j++)
                    {
                        string currentDisplayItem;
                        // Each value is cast to its declared type before formatting; any type
                        // other than these five throws, and the catch then empties the screen.
                        switch (drDataType)
                        {
                            case Modbus.Garlavia.AV9000.Diagnostics.eDataType.INT16:
                                currentDisplayItem = ((short) measRecord.GetData(j)).ToString(CultureManager.UICulture);
                                break;
                            case Modbus.Garlavia.AV9000.Diagnostics.eDataType.INT32:
                                currentDisplayItem = ((int) measRecord.GetData(j)).ToString(CultureManager.UICulture);
                                break;
                            case Modbus.Garlavia.AV9000.Diagnostics.eDataType.UINT16:
                                currentDisplayItem = ((UInt16) measRecord.GetData(j)).ToString(CultureManager.UICulture);
                                break;
                            case Modbus.Garlavia.AV9000.Diagnostics.eDataType.UINT32:
                                currentDisplayItem = ((UInt32) measRecord.GetData(j)).ToString(CultureManager.UICulture);
                                break;
                            case Modbus.Garlavia.AV9000.Diagnostics.eDataType.FLOAT32:
                                // Floats are shown with two decimals, so 3.14159 becomes 3.14.
                                currentDisplayItem = ((float) measRecord.GetData(j)).ToString("0.00", CultureManager.UICulture);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // create columns based on the label field
                        ((IDictionary<String, Object>)subMeasList[j]).Add(measRecord.Label.Trim(), currentDisplayItem);
                    }
                }

                SubMeasurements = subMeasList;
                // Draws with whatever scale and axis selections are current, since they are kept
                // when the record changes.
                UpdateGraph();
            }
            catch
            {
                // Any failure while parsing leaves no record and no data, so getters return empty
                // values, the plot is emptied and UpdateGraph does nothing.
                _diagRecord = null;
                SensorDiagnosticData = null;
                SubMeasurements = new List<ExpandoObject>();
                SpectrumDisplayData = null;
            }
            finally
            {
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Only raises notifications; the getters apply no unit conversion themselves.
        /// </summary>
        protected override void LevelUnitChanged()
        {
            OnPropertyChanged("LevelIn");
            OnPropertyChanged("RawLevel");
            return;
        }

        /// <summary>
        /// Velocity units affect the graph as well, because the velocity X axis is converted to the
        /// user unit and its title names that unit.
        /// </summary>
        protected override void VelocityUnitChanged()
        {
            OnPropertyChanged("VelocityFps");
            OnPropertyChanged("RawVelocity");
            UpdateGraph();
        }

        protected override void FlowUnitChanged()
        {
            OnPropertyChanged("FlowGpm");
            return;
        }

        protected override void TemperatureUnitChanged()
        {
            OnPropertyChanged("TemperatureC");
            return;
        }

        /// <summary>
        /// Returns without touching the plot when no data or no spectra are loaded. Otherwise it
        /// recomputes the points first and then sets titles that follow the same X and Y
        /// selections.
        /// </summary>
        private void UpdateGraph()
        {
            if (SensorDiagnosticData == null)
                return;

            if (SensorDiagnosticData.DiagFile.SpectrumCount <= 0)
                return;

            AdjustFftData();

            if (X_AxisSelected.Value == 1)
            {
                // The title carries the current user unit text, matching the conversion applied to
                // the x values in AdjustFftData.
                XAxisTitle = Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Velocity + " (" + VelocityUserUnitText + ")";
            }
            else
            {
                XAxisTitle = Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_DopplerShift;
            }

            YAxisTitle = Y_AxisSelected.Value == 0
                             ? Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_Amplitude
                             : Resources.AS950_SensorDiagnostics_SensorDiagnosticAV9000ViewModel_AmplitudeDB;
        }

        /// <summary>
        /// Turns the selected spectrum into one point per bin and sets the axis range from the
        /// first and last x values.
        /// </summary>
        private void AdjustFftData()
        {
            if (SensorDiagnosticData.DiagFile.SpectrumCount <= 0)
                return;

            var uxSpectrumGraphList = new List<Point>();
            // there are 3 raw spectrums: scale 3, 4, 5; 
            // retrieve the item we're supposed to display when the FftScaleOptions changes
            Modbus.Garlavia.AV9000.Diagnostics.Spectrum spectrum = SensorDiagnosticData.DiagFile.GetSpectrum(FftScaleSelected.Value);

            for (int i = 0; i < spectrum.Bins; ++i)
            {
                // Does not change unit conversion

                double xValue;

                UInt64 rawData = spectrum.GetFFTDataRecord(i);
                // Normalizes so that a raw value of 65535 gives 1.0 and 0 gives 0.0; larger raw
                // values give more than 1.
                double yValue = rawData/65535.0;

                // convert to log scale
                if (Y_AxisSelected.Value == 1)
                {
                    // A raw value of 0 would make the logarithm negative infinity, so the
                    // spectrum's dB_For_Zero is used instead.
                    if (rawData != 0)
                    {
                        // Computes power in decibels as 10·log10(y); raw 6554 gives y ≈ 0.1 and
                        // about -10 dB, and raw 65535 gives 0 dB.
                        yValue = 10.0 * Math.Log(yValue) / Math.Log(10.0);
                        if (spectrum.WordWidth == Modbus.Garlavia.AV9000.Diagnostics.eWordWidth.WW16)
                        {
                            yValue += spectrum.dB_fs;
                        }
                        else
                        {
                            // Other word widths subtract 10·log10(2^16), about 48.16 dB, instead
                            // of adding dB_fs.
                            yValue -= (10.0 * 16.0) * (Math.Log(2.0) / Math.Log(10.0));
                        }
                    }
                    else
                    {
                        // Zero bins get dB_fs added only for 16-bit words; other widths keep
                        // dB_For_Zero as it is.
                        yValue = spectrum.dB_For_Zero;
                        if (spectrum.WordWidth == Modbus.Garlavia.AV9000.Diagnostics.eWordWidth.WW16)
                        {
                            yValue += spectrum.dB_fs;
                        }
                    }
                }

                // convert to Hz or fps
                if (X_AxisSelected.Value == 0)
                {
                    // Bins are centered on Zero_Bin, so bins below it give negative x; with
                    // Zero_Bin 64 and Bin_Hz 2, bin 0 lands at -128 and bin 64 at 0.
                    xValue = ((i - spectrum.Zero_Bin)*spectrum.Bin_Hz);
                }
                else
                {
                    // convert fps to user-unit
                    xValue = ((i - spectrum.Zero_Bin)*spectrum.Bin_Fps);
                    // Converts from ft/s to the user's velocity unit, which is why
                    // VelocityUnitChanged redraws.
                    xValue = DataConverter.Convert(xValue, MeasurementUnitType.VelocityFt_s, VelocityUserUnit);
                }

                var point = new Point(xValue, yValue);
                uxSpectrumGraphList.Add(point);

                // The range follows bin order, so X_AxisMin comes from bin 0 and X_AxisMax from
                // the last bin; with no bins the range is left unchanged and an empty list is
                // shown.
                if (i == 0)
                {
                    X_AxisMin = xValue;
                }

                if (i == spectrum.Bins - 1)
                {
                    X_AxisMax = xValue;
                }
            }

            // A new list is built on each call, so the reference check in the setter passes and
            // the plot is notified.
            SpectrumDisplayData = uxSpectrumGraphList;
        }
    }
}
