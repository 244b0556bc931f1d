/*
 * Tests connecting to simulated AS950 instruments plugged on named COM ports, using the shared
 * Host connection. The success test picks the port in the connect dialog, connects, checks the
 * Site ID, checks that a second Connect changes nothing, and then disconnects. The two failure
 * tests either select a port with nothing plugged or change the simulated instrument's ID, and
 * then check through AssertConnectFails that the connection stays down. Each test unplugs its port
 * in a finally block, so later tests in the "Instrument" collection start clean.
 */
using System.Linq;
using System.Threading;
using Garlavia.Melmedor.AS950.Dialogs.ConnectDialog;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Comparables;
using Modbus.Garlavia.AS950.Simulation;
using Xunit;

namespace Garlavia.Melmedor.AS950.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, which matters because they all
    /// drive the one shared Host connection.
    /// </summary>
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
                // The plugged port need not be listed at once, so the test waits for it before
                // selecting it.
                Host.WaitUntil(() => dialog.AvailablePorts.Any(p => p.PortName == "COM21"));
                dialog.SelectedPort = dialog.AvailablePorts.First(p => p.PortName == "COM21");
                Assert.True(dialog.CanConnect());

                // Connect is called on the shared connection, not the dialog, so this passes only
                // if the dialog's selected port is the one the connection uses.
                Host.Connection.Connect();
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Connected);
                // The Site ID can arrive after the state turns Connected, so it gets its own wait.
                Host.WaitUntil(() => Host.Connection.SiteId == instrument.SiteId);

                // Connecting again while connected leaves the state and the Site ID as they are.
                Host.Connection.Connect();
                // The pause gives the second Connect time to change something; without it the
                // asserts could run before any change and pass regardless.
                Thread.Sleep(1000);
                Assert.Equal(ConnectState.Connected, Host.Connection.ConnectState);
                Assert.Equal(instrument.SiteId, Host.Connection.SiteId);
                Host.Connection.Disconnect();
                // Waiting for Disconnected leaves the connection down for the next test.
                Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
            }
            finally
            {
                SimulatedAS950.Unplug("COM21");
            }
        }

        [Fact]
        public void ConnectingToAPortNotInTheListEndsDisconnected()
        {
            var bootstrapper = Host.Bootstrapper;
            // The port is set directly on the connection, and no simulated instrument is plugged
            // on COM29 in this file.
            Host.Connection.SelectedPort = new CommunicationsPortComparable("COM29", true, "Garlavia AS950 USB Serial Port");
            AssertConnectFails();
        }

        [Fact]
        public void ConnectingToAnotherInstrumentEndsDisconnected()
        {
            var bootstrapper = Host.Bootstrapper;
            var instrument = SimulatedAS950.Plug("COM22");
            try
            {
                // The ID is changed before the port is selected, so the connect sees an instrument
                // the test expects to be refused.
                instrument.InstrumentId = 0x86;
                // The instrument's own device description is used, so only its ID differs from a
                // valid instrument.
                Host.Connection.SelectedPort = new CommunicationsPortComparable("COM22", true, instrument.DeviceDescription);
                AssertConnectFails();
            }
            finally
            {
                SimulatedAS950.Unplug("COM22");
            }
        }

        /// <summary>
        /// Waiting for Disconnected alone could pass before Connect had any effect, so the helper
        /// pauses and checks again that the state stayed Disconnected and that no Site ID was set.
        /// </summary>
        private static void AssertConnectFails()
        {
            Host.Connection.Connect();
            Host.WaitUntil(() => Host.Connection.ConnectState == ConnectState.Disconnected);
            Thread.Sleep(1000);
            Assert.Equal(ConnectState.Disconnected, Host.Connection.ConnectState);
            Assert.True(string.IsNullOrEmpty(Host.Connection.SiteId));
        }
    }
}
