// Stand-in for the host program's IInstrumentConnectSettingsViewModel (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.ObjectModel;
using Garlavia.Melmedor.Infrastructure.Comparables;

namespace Garlavia.Melmedor.Infrastructure.Dialogs.ConnectInstrument
{
    public interface IInstrumentConnectSettingsViewModel
    {
        ObservableCollection<CommunicationsPortComparable> AvailablePorts { get; }

        CommunicationsPortComparable SelectedPort { get; set; }

        bool IsVirtualUsb { get; }

        event EventHandler<EventArgs> SettingsChanged;

        bool CanConnect();
    }
}
