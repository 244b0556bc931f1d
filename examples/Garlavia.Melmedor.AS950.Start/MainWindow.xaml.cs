/*
 * A WPF test window that drives one instrument driver through a service locator. The constructor
 * picks the driver, resolves its instrument by the driver's type name and hands that instrument to
 * the connection manager. It then fills the tabs and panels with views resolved by the names the
 * driver information gives, and makes the instrument the window's DataContext. The connect,
 * disconnect and download buttons call the instrument. Open loads a site file into a repository
 * and lists its sensor diagnostic records, and selecting a record passes it to the diagnostics
 * view; every handler runs through Run, so an exception becomes a message box.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CommonServiceLocator;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;
using Garlavia.Melmedor.Infrastructure.Instruments;
using Garlavia.Melmedor.Infrastructure.Services;
using Garlavia.Melmedor.Infrastructure.Services.DriverInfo;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
using Garlavia.Melmedor.Infrastructure.Services.Repository;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.AS950.Start
{
    /// <summary>
    /// The views named in the driver's DriverInformation, and the host's connect, download and
    /// open commands on the driver's instrument.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IServiceLocator _locator;
        private readonly DriverInformation _driver;
        private readonly IInstrument _instrument;
        private readonly ISensorDiagnosticsView _sensorDiagnosticsView;

        public MainWindow(IServiceLocator locator)
        {
            InitializeComponent();
            _locator = locator;
            // Single throws when the locator lists no driver or more than one, so the window
            // cannot be built in either case.
            _driver = locator.GetInstance<IAvailableDrivers>().Drivers.Single();
            _instrument = locator.GetInstance<IInstrument>(_driver.InstrumentTypeName);
            // The connection manager gets the same instrument object that the buttons and the
            // DataContext use, so all of them act on one instrument.
            locator.GetInstance<IInstrumentConnectionManager>().Instrument = _instrument;
            var connectView = locator.GetInstance<IInstrumentConnectSettingsView>(_driver.ConnectDialogViewName);
            ConnectTab.Content = connectView;
            ToolsTab.Content = locator.GetInstance<IInstrumentToolsView>(_driver.InstrumentToolsViewName);
            ImportTab.Content = locator.GetInstance<object>(_driver.ImportFromUsbViewName);
            // The diagnostics view is keyed by the AS950 type's number written as invariant text,
            // not by a name from the driver information.
            _sensorDiagnosticsView = locator.GetInstance<ISensorDiagnosticsView>(((int)InstrumentType.AS950).ToString(CultureInfo.InvariantCulture));
            DiagnosticsPanel.Content = _sensorDiagnosticsView;
            // Connect is enabled only while the connect view's CanConnect property allows it; the
            // binding reads that property straight from the view object.
            ConnectButton.SetBinding(IsEnabledProperty, new Binding("CanConnect") { Source = connectView });
            DataContext = _instrument;
            // The connect view is disposed when the window closes, and only if it implements
            // IDisposable.
            Closed += (s, e) => (connectView as IDisposable)?.Dispose();
        }

        private void OnConnect(object sender, RoutedEventArgs e)
        {
            Run(_instrument.Connect);
        }

        private void OnDisconnect(object sender, RoutedEventArgs e)
        {
            Run(_instrument.Disconnect);
        }

        private void OnDownload(object sender, RoutedEventArgs e)
        {
            Run(() => _instrument.ShowDownloadDataDialog(this, true));
        }

        private void OnOpen(object sender, RoutedEventArgs e)
        {
            Run(() =>
            {
                var fileName = string.Empty;
                // The dialog writes the chosen path into fileName through ref; a false result, as
                // on cancel, ends the action with nothing loaded.
                if (!_locator.GetInstance<ICommonDialogService>().ShowOpenFileDialog(ref fileName, _driver.SiteFileFilter))
                {
                    return;
                }

                var repositoryManager = _locator.GetInstance<IRepositoryManager>();
                if (!repositoryManager.IsConnected)
                {
                    // The memory repository is connected only on the first open, so later files
                    // load into the same repository.
                    repositoryManager.Connect("MemoryRepository");
                }

                // The loader is keyed by the extension without its dot, in lower case; for
                // example, "Site.DSB" gives "dsb".
                var loader = _locator.GetInstance<IDataFileLoader>(Path.GetExtension(fileName).Substring(1).ToLowerInvariant());
                var id = loader.LoadFile(fileName, repositoryManager, true, _locator.GetInstance<ILoggerFacade>());
                // The loader returns the id of the site it stored, and that id finds the site
                // again in the repository.
                var site = repositoryManager.Sites.GetSingle(s => s.Id == id);
                DiagnosticRecords.ItemsSource = site.SensorDiagnosticData.ToList();
                Status.Text = string.Format("{0}: site '{1}', {2} measurements, {3} events", Path.GetFileName(fileName), site.SiteId, site.MeasurementData.Count, site.EventLogData.Count);
            });
        }

        private void OnDiagnosticRecordSelected(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the as-cast gives null and the view receives null.
            Run(() => _sensorDiagnosticsView.SelectedDiagnosticRecord = DiagnosticRecords.SelectedItem as SensorDiagnosticRecord);
        }

        /// <summary>
        /// Every button handler goes through here, so an exception from the instrument, the loader
        /// or a view shows its message in an error box titled with the window title and does not
        /// leave the handler.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
