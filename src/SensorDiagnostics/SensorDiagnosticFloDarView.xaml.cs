/*
 * Gives the FloDar diagnostics view its own view model as DataContext and forwards
 * SelectedDiagnosticRecord to it, so a host setting the record through ISensorDiagnosticsView
 * drives that model.
 */
using System.Windows.Controls;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;

namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
    /// <summary>
    /// Interaction logic for SensorDiagnosticFloDarView.xaml
    /// </summary>
    public partial class SensorDiagnosticFloDarView : UserControl, ISensorDiagnosticsView
    {
        public SensorDiagnosticFloDarView()
        {
            InitializeComponent();
            DataContext = new SensorDiagnosticFloDarViewModel();
        }

        private SensorDiagnosticFloDarViewModel ViewModel
        {
            // The cast throws if DataContext has been replaced with another type.
            get { return (SensorDiagnosticFloDarViewModel) DataContext; }
        }

        public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
            get { return ViewModel.SelectedDiagnosticRecord; }
            set { ViewModel.SelectedDiagnosticRecord = value; }
        }
    }
}
