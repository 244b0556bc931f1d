// Stand-in for the host program's unit settings (Garlavia.Melmedor.Infrastructure); not the real one.
using System.ComponentModel;
using System.ComponentModel.Composition;
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Units
{
    /// <summary>A unit the user chose to see a quantity in.</summary>
    public class DisplayUnit
    {
        public DisplayUnit(MeasurementUnitType measurementUnitType)
        {
            MeasurementUnitType = measurementUnitType;
        }

        public MeasurementUnitType MeasurementUnitType { get; private set; }
    }

    /// <summary>
    /// The user's preferred display units, shared by the application; each change is raised
    /// under the property's name. They start at the base units.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UnitSettings : INotifyPropertyChanged
    {
        private DisplayUnit _length = new DisplayUnit(MeasurementUnitType.Inch);
        private DisplayUnit _velocity = new DisplayUnit(MeasurementUnitType.FeetPerSecond);
        private DisplayUnit _flow = new DisplayUnit(MeasurementUnitType.GallonsPerMinute);
        private DisplayUnit _temperature = new DisplayUnit(MeasurementUnitType.DegCelsius);

        public event PropertyChangedEventHandler PropertyChanged;

        public DisplayUnit PreferredDisplayUnitsForLength
        {
            get { return _length; }
            set { _length = value; OnPropertyChanged("PreferredDisplayUnitsForLength"); }
        }

        public DisplayUnit PreferredDisplayUnitsForVelocity
        {
            get { return _velocity; }
            set { _velocity = value; OnPropertyChanged("PreferredDisplayUnitsForVelocity"); }
        }

        public DisplayUnit PreferredDisplayUnitsForFlow
        {
            get { return _flow; }
            set { _flow = value; OnPropertyChanged("PreferredDisplayUnitsForFlow"); }
        }

        public DisplayUnit PreferredDisplayUnitsForTemperature
        {
            get { return _temperature; }
            set { _temperature = value; OnPropertyChanged("PreferredDisplayUnitsForTemperature"); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
