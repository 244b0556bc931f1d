/*
 * Code-behind for the AS950 sensor diagnostics control, exported through MEF under the contract
 * string in _strInstrumentId as a non-shared ISensorDiagnosticsView, so each import gets a fresh
 * instance. The imported view model becomes the DataContext, and SelectedDiagnosticRecord simply
 * forwards to it.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    [Export(_strInstrumentId, typeof(ISensorDiagnosticsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AS950SensorDiagnosticsView : UserControl, ISensorDiagnosticsView
    {
        const string _strInstrumentId = "133";
        private readonly ILoggerFacade _logger;
        [Import]
        public AS950SensorDiagnosticsViewModel ViewModel
        {
            get
            {
                return DataContext as AS950SensorDiagnosticsViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Forwards to the view model; if DataContext is not an AS950SensorDiagnosticsViewModel,
        /// ViewModel is null and either accessor throws NullReferenceException.
        /// </summary>
        public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
            get
            {
                return ViewModel.SelectedDiagnosticRecord;
            }
            set
            {
                ViewModel.SelectedDiagnosticRecord = value;
            }
        }

        [ImportingConstructor]
        public AS950SensorDiagnosticsView(ILoggerFacade logger)
        {
            InitializeComponent();
            _logger = logger;
            _logger.Log("Creating AS950SensorDiagnosticsView.", Category.Debug, Priority.None);
        }
    }
}
