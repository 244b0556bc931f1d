// Stand-in for the host program's driver registration (Garlavia.Melmedor.Infrastructure); not the real one.
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

namespace Garlavia.Melmedor.Infrastructure.Services.DriverInfo
{
    /// <summary>
    /// What a driver module tells the host: the MEF contract names of its views and instrument,
    /// and its file filters.
    /// </summary>
    public class DriverInformation
    {
        public string DriverName { get; set; }

        /// <summary>Contract name of the ICommand that shows the main view for this driver.</summary>
        public string DefaultView { get; set; }

        public string ProgramEditorViewName { get; set; }

        public string ConnectDialogViewName { get; set; }

        public string InstrumentViewName { get; set; }

        public string InstrumentToolsViewName { get; set; }

        /// <summary>Contract name of the driver's IInstrument export.</summary>
        public string InstrumentTypeName { get; set; }

        public string ImportFromUsbViewName { get; set; }

        public string SiteFileFilter { get; set; }

        public string ExportToFSDATAFileFilter { get; set; }

        /// <summary>A WPF element showing the instrument.</summary>
        public object InstrumentImage { get; set; }

        public bool IsImportFromUsbViewSupported { get; set; }
    }

    public interface IAvailableDrivers
    {
        ReadOnlyObservableCollection<DriverInformation> Drivers { get; }

        void AddDriverInformation(DriverInformation driverInformation);
    }

    /// <summary>
    /// The drivers registered so far, in order of registration.
    /// </summary>
    [Export(typeof(IAvailableDrivers))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AvailableDrivers : IAvailableDrivers
    {
        private readonly ObservableCollection<DriverInformation> _drivers = new ObservableCollection<DriverInformation>();

        public AvailableDrivers()
        {
            Drivers = new ReadOnlyObservableCollection<DriverInformation>(_drivers);
        }

        public ReadOnlyObservableCollection<DriverInformation> Drivers { get; private set; }

        public void AddDriverInformation(DriverInformation driverInformation)
        {
            if (driverInformation == null)
            {
                throw new System.ArgumentNullException("driverInformation");
            }

            _drivers.Add(driverInformation);
        }
    }
}
