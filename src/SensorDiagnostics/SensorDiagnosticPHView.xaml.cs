namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
  using System.Windows.Controls;
  using Garlavia.Melmedor.DataModel;
  using Garlavia.Melmedor.Infrastructure.Drivers;
/// <summary>
/// Interaction logic for SensorDiagnosticPHView.xaml
/// </summary>
public partial class SensorDiagnosticPHView : UserControl, ISensorDiagnosticsView
    {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SensorDiagnosticPHView"/> class.
    /// </summary>
    public SensorDiagnosticPHView()
        {
        // The view creates and owns its view model, so the view model exists before any record is
        // assigned through SelectedDiagnosticRecord.
        this.InitializeComponent();

        // ViewModel
        this.DataContext = new SensorDiagnosticPHViewModel();
        }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets or sets the view model
    /// </summary>
    /// <value>
    /// THe instance of <see cref="SensorDiagnosticPHViewModel"/>.
    /// </value>
    private SensorDiagnosticPHViewModel ViewModel
        {
        // The cast assumes DataContext is never replaced by another object; if it is, this throws
        // InvalidCastException.
        get { return (SensorDiagnosticPHViewModel)this.DataContext; }
        }

    #endregion Properties

    #region ISensorDiagnosticsView Implementation

    /// <summary>
    /// Gets or sets the sensor diagnostic record used to drive the display to show a past diagnostic record instead of the current diagnostic record.
    /// </summary>
    /// <value>The sensor diagnostic record collected from the Garlavia Sc device.</value>
    public SensorDiagnosticRecord SelectedDiagnosticRecord
        {
        // The view holds no record of its own; reads and writes pass straight to the view model,
        // whose change handler rebuilds the display.
        get { return this.ViewModel.SelectedDiagnosticRecord; }
        set { this.ViewModel.SelectedDiagnosticRecord = value; }
        }

    #endregion ISensorDiagnosticsView Implementation
    }
}
