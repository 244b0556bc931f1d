// Stand-in for the host program's IInstrument (Garlavia.Melmedor.Infrastructure); not the real one.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Comparables;

namespace Garlavia.Melmedor.Infrastructure.Drivers
{
    /// <summary>
    /// An instrument a driver exports under its DriverInformation.InstrumentTypeName.
    /// </summary>
    public interface IInstrument : INotifyPropertyChanged
    {
        ConnectState ConnectState { get; }

        string SiteId { get; }

        ObservableCollection<CommunicationsPortComparable> AvailablePorts { get; }

        CommunicationsPortComparable SelectedPort { get; set; }

        void Connect();

        void Disconnect();

        void ShowDownloadDataDialog(object owner, bool allowFileOpen);
    }
}
