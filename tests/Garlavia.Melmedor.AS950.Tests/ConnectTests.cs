using System.Linq;
using Garlavia.Melmedor.AS950.Dialogs.ConnectDialog;
using Garlavia.Melmedor.Infrastructure.Communications;
using Modbus.Garlavia.AS950.Simulation;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    [Collection("Instrument")]
    public class ConnectTests
    {
        [Fact]
        public void PickingThePluggedPortAndConnectingShowsTheSiteId()
        {
            var bootstrapper = Host.Bootstrapper;
            var instrument = SimulatedAS950.Plug("COM21");
            try
            {
                var dialog = new ConnectAS950DialogViewModel();
                Host.WaitUntil(() => dialog.AvailablePorts.Any(p => p.PortName == "COM21"));
                dialog.SelectedPort = dialog.AvailablePorts.First(p => p.PortName == "COM21");
                Assert.True(dialog.CanConnect());

                Host.Connection.Connect();
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected);
                Host.WaitUntil(() => Host.Connection.SiteId == instrument.SiteId);
                Host.Connection.Disconnect();
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
            }
            finally
            {
                SimulatedAS950.Unplug("COM21");
            }
        }
    }
}
