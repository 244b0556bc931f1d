/*
 * Chooses which sensor-specific diagnostics control to show for the selected diagnostic record.
 * Setting SelectedDiagnosticRecord raises change notifications for itself and for CurrentView, so
 * a binding on CurrentView re-reads it. That getter picks a control from the record's Sensor
 * value, hands the record to it and returns it. Each per-sensor control is created on first use
 * and then reused for later records, so there is at most one instance per sensor type for the life
 * of this view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AS950SensorDiagnosticsViewModel : ViewModelBase
    {
        private readonly ILoggerFacade _logger;
        /// <summary>
        /// Lazy caches behind the SensorDiag*View properties; each stays null until that sensor
        /// type is first shown.
        /// </summary>
        private UserControl _sensorDiagFloDarView;
        private UserControl _sensorDiagAV9000View;
        private UserControl _sensorDiagUS9000View;
        private UserControl _sensorDiagFloToteView;
        private UserControl _sensorDiagPHView;
        public UserControl CurrentView
        {
            get
            {
                // No control is shown when nothing is selected or when the record belongs to an
                // instrument other than the AS950.
                if (SelectedDiagnosticRecord == null) return null;
                if (SelectedDiagnosticRecord.InstrumentId != (short)InstrumentType.AS950) return null;
                UserControl currentUserControl = null;
                // Sensor values without a case, such as (int)SensorType.SVSSensor, leave
                // currentUserControl null, so the getter returns null and nothing is displayed.
                switch (SelectedDiagnosticRecord.Sensor)
                {
                    case (int)SensorType.FloDarSensor:
                        currentUserControl = SensorDiagFloDarView;
                        break;
                    case (int)SensorType.AV9000Sensor:
                        currentUserControl = SensorDiagAV9000View;
                        break;
                    case (int)SensorType.US9000Sensor:
                        currentUserControl = SensorDiagUS9000View;
                        break;
                    case (int)SensorType.FloToteSensor:
                        currentUserControl = SensorDiagFloToteView;
                        break;
                    case (int)SensorType.pHSensor:
                        currentUserControl = SensorDiagPHView;
                        break;
                }
                var sensorDiagView = currentUserControl as ISensorDiagnosticsView;

                // A control that does not implement ISensorDiagnosticsView is also treated as
                // nothing to show.
                if (sensorDiagView == null) return null;
                // The record is pushed into the cached control on every read, so a reused control
                // gets the latest selection each time CurrentView is read.
                sensorDiagView.SelectedDiagnosticRecord = SelectedDiagnosticRecord;

                return currentUserControl;
            }
        }

        private UserControl SensorDiagFloDarView
        {
            get { return _sensorDiagFloDarView ?? (_sensorDiagFloDarView = new SensorDiagnosticFloDarView()); }
        }

        private UserControl SensorDiagAV9000View
        {
            get { return _sensorDiagAV9000View ?? (_sensorDiagAV9000View = new SensorDiagnosticAV9000View()); }
        }        
        private UserControl SensorDiagUS9000View
        {
            get { return _sensorDiagUS9000View ?? (_sensorDiagUS9000View = new SensorDiagnosticUS9000View()); }
        }        
        private UserControl SensorDiagFloToteView
        {
            get { return _sensorDiagFloToteView ?? (_sensorDiagFloToteView = new SensorDiagnosticFloToteView()); }
        }
        private UserControl SensorDiagPHView
        {
            get { return _sensorDiagPHView ?? (_sensorDiagPHView = new SensorDiagnosticPHView()); }
        }
        
        
        
        private SensorDiagnosticRecord _selectedDiagnosticRecord;
        public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
            get
            {
                return _selectedDiagnosticRecord;
            }
            set
            {
                _selectedDiagnosticRecord = value;
                // CurrentView must be notified too, because its value is derived from this record
                // and it has no setter of its own.
                OnPropertyChanged("SelectedDiagnosticRecord");
                OnPropertyChanged("CurrentView");
            }
        }

        [ImportingConstructor]
        public AS950SensorDiagnosticsViewModel(ILoggerFacade logger)
        {
            _logger = logger;

            _logger.Log("Creating AS950SensorDiagnosticsViewModel.", Category.Debug, Priority.None);
        }
    }
}
