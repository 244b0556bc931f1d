/*
 * Shows one selected diagnostic log record of the Us9000 sensor type. When the selection changes,
 * it deserializes the record's XML into a FileLogRecord, exposes the Us9000 body through nullable
 * read-only properties and turns its distance sub-measurements into numbered graph points. Records
 * of another sensor type, and any failure while loading, clear all state. A length-unit change
 * reloads everything, so the points carry the new unit, while other unit changes only re-notify
 * the matching value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.ExtensionMethods;
using Modbus.Garlavia.AS950.FileLog;

using Garlavia.Melmedor.Infrastructure.ExtensionMethods;

using ModbusMeasurementUnitType = Modbus.Garlavia.AS950.Enumerations.MeasurementUnitType;
using ModbusChannelSourceType = Modbus.Garlavia.AS950.Enumerations.ChannelSourceType;
using DataModelChannelType = Garlavia.Melmedor.DataModel.ChannelType;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class SensorDiagnosticUS9000ViewModel : SensorDiagnosticViewModelBase
    {
        private IFileLogRecord _diagRecord = null;
        private List<US9000SubMeasurementRecord> _graphData = null;

        #region Presentation Support Properties

        public string YAxisTitle
        {
            // The distance channel's short name followed by the current length unit in
            // parentheses, as in "N (U)".
            get { return string.Format("{0} ({1})", DataModelChannelType.Distance.GetShortName(), LevelUserUnit.GetShortName()); }
        }

        public string SensorTypeText { get { return AS950SensorTypes.GetName(SensorType.Us9000); } }

        public int? PortNumber
        {
            get
            {
                if(_diagRecord != null)
                {
                    ModbusChannelSourceType dataSource = _diagRecord.DataSource;
                    // Only these two sources produce a port number, which is the enum's numeric
                    // value; any other source, or no record, gives null.
                    if(dataSource == ModbusChannelSourceType.External || dataSource == ModbusChannelSourceType.Internal)
                    {                        
                        return (int)dataSource;
                    }
                }

                return null;
            }
        }

        public DateTime? RecordTime
        {
            get
            {
                if(_diagRecord == null)
                    return null;

                return _diagRecord.RecordTime;
            }
        }

        public string FirmwareVersion
        {
            get 
            {
                if(SensorDiagnosticData == null)
                    return string.Empty;

                // Two decimal places in the current UI culture, so the decimal separator follows
                // the user's language.
                return SensorDiagnosticData.FirmwareVersion.ToString("F2", System.Globalization.CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// This reading and the ones below return raw values from the record body; unit changes
        /// re-notify them, but no conversion happens here.
        /// </summary>
        public float? VelocityFps
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.Velocity;
            }
        }

        public float? LevelIn
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.Level;
            }
        }

        public float? DistanceIn
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.DistanceFiltered;
            }
        }

        public float? ZeroLevelDistance
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.ZeroLevelDistance;
            }
        }

        public float? TemperatureC
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.Temperature;
            }
        }

        public float? FlowGpm
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.Flow;
            }
        }

        public int? NumberOfEchoLoss
        {
            get
            {
                if(SensorDiagnosticData == null)
                    return null;

                return SensorDiagnosticData.NumberOfEchoLoss;
            }
        }

        private IUs9000RecordBody SensorDiagnosticData { get; set; }

        public List<US9000SubMeasurementRecord> GraphData
        {
            get { return _graphData; }
            set 
            {
                _graphData = value;
                OnPropertyChanged("GraphMaxX");
                OnPropertyChanged("GraphMinY");
                OnPropertyChanged("GraphMaxY");
                OnPropertyChanged("GraphData");
            }
        }

        public float GraphMaxX
        {
            // Point count, or 1 when there is no graph data at all; an empty list gives 0.
            get { return GraphData != null ? GraphData.Count : 1; }
        }

        public float GraphMinY
        {
            // Return min value - 5 or 0 if min - 5 < 0.
            get 
            {
                if(GraphData == null)
                    return 0;

                // Min throws InvalidOperationException on an empty list, and this getter does not
                // catch it. For example, a minimum of 3.2 gives -1.8, which is clamped to 0, and a
                // minimum of 12.7 gives 7.7, which Convert.ToInt32 rounds to 8.
                float min = GraphData.Min(x => x.DistanceInches);
                min = (min - 5 < 0) ? 0 : min - 5;
                return Convert.ToInt32(min);
            }
        }

        public float GraphMaxY
        {
            // Return max value + 5.
            get 
            {
                if(GraphData == null)
                    return 0;

                // For example, a maximum of 20.4 becomes 25.4 and rounds to 25; Convert.ToInt32
                // rounds halves to even, so 24.5 would become 24.
                return Convert.ToInt32(GraphData.Max(x => x.DistanceInches) + 5);
            }
        }

        #endregion // Presentation Support Properties

        #region Methods

        protected override void SelectedDiagnosticRecordChanged()
        {
            try
            {
                bool isUs9000 = false;

                if(SelectedDiagnosticRecord != null)
                    isUs9000 = (SelectedDiagnosticRecord.Sensor == (int)SensorType.Us9000);

                if(!isUs9000)
                {
                    _diagRecord = null;
                    SensorDiagnosticData = null;
                    GraphData = null;

                    return;
                }

                // A failed deserialization, or a body that is not an IUs9000RecordBody (the
                // as-cast then gives null and the next access throws), ends in the catch block.
                _diagRecord = SelectedDiagnosticRecord.Data.FromXml<FileLogRecord>();
                SensorDiagnosticData = _diagRecord.RecordBody as IUs9000RecordBody;

                // The lambda increments i as ToList enumerates, so points are numbered 1, 2, 3 in
                // source order, and each point takes the length unit that is current at this
                // moment.
                int i = 1;
                GraphData = SensorDiagnosticData.DistanceSubMeasurements.Select(rec => new US9000SubMeasurementRecord(i++, rec, LevelUserUnit)).ToList();
            }
            catch
            {
                _diagRecord = null;
                SensorDiagnosticData = null;
                GraphData = null;
            }
            finally
            {
                // Runs on success, on the early return and on failure alike; a null property name
                // is the conventional signal for bindings to refresh everything.
                OnPropertyChanged(null);
            }
        }

        #endregion // Methods

        #region Event Handlers

        protected override void LevelUnitChanged()
        {
            // A full reload, because each graph point stores the length unit it was built with.
            SelectedDiagnosticRecordChanged();
        }

        protected override void VelocityUnitChanged()
        {
            OnPropertyChanged("VelocityFps");
        }

        protected override void FlowUnitChanged()
        {
            OnPropertyChanged("FlowGpm");
        }

        protected override void TemperatureUnitChanged()
        {
            OnPropertyChanged("TemperatureC");
        }

        #endregion // Event Handlers
    }
}
