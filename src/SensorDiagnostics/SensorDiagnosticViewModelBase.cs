/*
 * Base for sensor diagnostic view models. It resolves a logger and the shared UnitSettings from
 * the service locator, listens weakly to UnitSettings property changes, and turns each
 * preferred-unit change into notifications for the matching user-unit properties plus a call to a
 * hook for that quantity. Base units are fixed per quantity, while user units are read live from
 * UnitSettings. Derived classes must override the selection hook and all four unit hooks, because
 * the base versions throw; the setter of SelectedDiagnosticRecord runs the selection hook, and
 * ReceiveWeakEvent runs the unit hooks.
 */
using System;

using Microsoft.Practices.Prism.Logging;
using CommonServiceLocator;

using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Units;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Garlavia.Melmedor.Infrastructure.ExtensionMethods;

using MeasurementUnitType = Garlavia.Melmedor.DataModel.MeasurementUnitType;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    public class SensorDiagnosticViewModelBase : ViewModelBase
    {
        private SensorDiagnosticRecord _selectedDiagnosticRecord = null;

        public SensorDiagnosticViewModelBase() : base()
        {
            AppLogger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            UnitSettings = ServiceLocator.Current.GetInstance<UnitSettings>();

            // An empty property name subscribes to every property of UnitSettings, and the weak
            // event manager keeps the settings object from holding this view model alive.
            System.ComponentModel.PropertyChangedEventManager.AddListener(UnitSettings, this, string.Empty);
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only once and only on explicit disposal; base.Dispose is still called
            // on every path.
            if(!Disposed)
            {
                if(disposing)
                {
                    System.ComponentModel.PropertyChangedEventManager.RemoveListener(UnitSettings, this, string.Empty);
                }
            }

            base.Dispose(disposing);
        }

        #endregion // IDisposable

        #region IWeakEventListener

        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            System.ComponentModel.PropertyChangedEventArgs args = e as System.ComponentModel.PropertyChangedEventArgs;
            // Returning false tells the weak event manager that the event was not handled.
            if(args == null)
                return false;

            if(sender is UnitSettings)
            {
                // Only the four preferred-unit names trigger work; any other UnitSettings property
                // falls through, and the method still reports the event as handled.
                switch(args.PropertyName)
                {
                    case "PreferredDisplayUnitsForLength":
                    {
                        // Each branch raises the unit and its text, then calls the matching hook;
                        // the Us9000 view model rebuilds its graph from the length hook.
                        OnPropertyChanged("LevelUserUnit");
                        OnPropertyChanged("LevelUserUnitText");
                        LevelUnitChanged();
                        break;
                    }
                    case "PreferredDisplayUnitsForVelocity":
                    {
                        OnPropertyChanged("VelocityUserUnit");
                        OnPropertyChanged("VelocityUserUnitText");
                        VelocityUnitChanged();
                        break;
                    }
                    case "PreferredDisplayUnitsForFlow":
                    {
                        OnPropertyChanged("FlowUserUnit");
                        OnPropertyChanged("FlowUserUnitText");
                        FlowUnitChanged();
                        break;
                    }
                    case "PreferredDisplayUnitsForTemperature":
                    {
                        OnPropertyChanged("TemperatureUserUnit");
                        OnPropertyChanged("TemperatureUserUnitText");
                        TemperatureUnitChanged();
                        break;
                    }
                }

                return true;
            }

            // None of the sources found.
            return false;
        }

        #endregion // IWeakEventListener

        #region Presentation Support Properties

        protected ILoggerFacade AppLogger { get; private set; }

        protected UnitSettings UnitSettings { get; private set; }

        public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
            get { return _selectedDiagnosticRecord; }
            set
            {
                // The field is set before the hook so that the override reads the new record, and
                // the SelectedDiagnosticRecord notification comes after it; a class that keeps the
                // base hook throws here.
                _selectedDiagnosticRecord = value;
                SelectedDiagnosticRecordChanged();
                OnPropertyChanged("SelectedDiagnosticRecord");
            }
        }

        /// <summary>
        /// A fixed unit for stored level values; the user unit may differ, and both it and its
        /// short text are taken from UnitSettings on every read.
        /// </summary>
        public MeasurementUnitType LevelBaseUnit 
        { 
            get 
            { 
                return MeasurementUnitType.Inch; 
            }
        }

        public MeasurementUnitType LevelUserUnit 
        { 
            // Not cached, which is why the weak-event handler only needs to raise notifications.
            get { return UnitSettings.PreferredDisplayUnitsForLength.MeasurementUnitType; }
        }

        public string LevelUserUnitText
        {
            get { return LevelUserUnit.GetShortName(); }
        }

        /// <summary>
        /// Velocity, flow and temperature follow the same pattern as level: a fixed base unit, a
        /// live user unit and its short text.
        /// </summary>
        public MeasurementUnitType VelocityBaseUnit 
        { 
            get 
            { 
                return MeasurementUnitType.FeetPerSecond; 
            }
        }

        public MeasurementUnitType VelocityUserUnit 
        { 
            get 
            { 
                return UnitSettings.PreferredDisplayUnitsForVelocity.MeasurementUnitType; 
            }
        }

        public string VelocityUserUnitText
        {
            get { return VelocityUserUnit.GetShortName(); }
        }

        public MeasurementUnitType FlowBaseUnit 
        { 
            get 
            { 
                return MeasurementUnitType.GallonsPerMinute; 
            }
        }

        public MeasurementUnitType FlowUserUnit 
        { 
            get 
            { 
                return UnitSettings.PreferredDisplayUnitsForFlow.MeasurementUnitType; 
            }
        }

        public string FlowUserUnitText
        {
            get { return FlowUserUnit.GetShortName(); }
        }

        public MeasurementUnitType TemperatureBaseUnit 
        { 
            get 
            { 
                return MeasurementUnitType.DegCelsius; 
            }
        }

        public MeasurementUnitType TemperatureUserUnit 
        { 
            get 
            { 
                return UnitSettings.PreferredDisplayUnitsForTemperature.MeasurementUnitType; 
            }
        }

        public string TemperatureUserUnitText
        {
            get { return TemperatureUserUnit.GetShortName(); }
        }

        #endregion // Presentation Support Properties

        #region Methods

        protected virtual void SelectedDiagnosticRecordChanged()
        {
            // Throws, so a derived class without an override fails on the first selection.
            throw new NotImplementedException("SensorDiagnosticViewModelBase.SelectedDiagnosticRecordChanged() must be overridden in derived classes.");
        }

        #endregion // Methods

        #region Event Handlers

        protected virtual void LevelUnitChanged()
        {
            // Called from ReceiveWeakEvent when the preferred length unit changes; like the other
            // unit hooks, it throws unless overridden.
            throw new NotImplementedException("SensorDiagnosticViewModelBase.LevelUnitChanged() must be overridden in derived classes.");
        }

        protected virtual void VelocityUnitChanged()
        {
            throw new NotImplementedException("SensorDiagnosticViewModelBase.VelocityUnitChanged() must be overridden in derived classes.");
        }

        protected virtual void FlowUnitChanged()
        {
            throw new NotImplementedException("SensorDiagnosticViewModelBase.FlowUnitChanged() must be overridden in derived classes.");
        }

        protected virtual void TemperatureUnitChanged()
        {
            throw new NotImplementedException("SensorDiagnosticViewModelBase.TemperatureUnitChanged() must be overridden in derived classes.");
        }

        #endregion // Event Handlers 
    }
}
