namespace Garlavia.Melmedor.AS950.SensorDiagnostics
{
using System.Windows.Controls;
using Garlavia.Melmedor.DataModel;
using Garlavia.Melmedor.Infrastructure.Drivers;

/// <summary>
/// Interaction logic for SensorDiagnosticFloToteView.xaml
/// </summary>
public partial class SensorDiagnosticFloToteView : UserControl, ISensorDiagnosticsView
  {
  #region Constructor

  /// <summary>
  /// Initializes a new instance of the <see cref="SensorDiagnosticFloToteView"/> class.
  /// </summary>
  public SensorDiagnosticFloToteView()
    {
    // The view creates and owns its view model, so the view model exists before any record is
    // assigned through SelectedDiagnosticRecord.
    this.InitializeComponent();

    // ViewModel
    this.DataContext = new SensorDiagnosticFloToteViewModel();
    }

  #endregion Constructor

  #region Properties

  /// <summary>
  /// Gets or sets the view model
  /// </summary>
  /// <value>
  /// THe instance of <see cref="SensorDiagnosticFloToteViewModel"/>.
  /// </value>
  private SensorDiagnosticFloToteViewModel ViewModel
    {
    // The cast assumes DataContext is never replaced by another object; if it is, this throws
    // InvalidCastException.
    get { return (SensorDiagnosticFloToteViewModel)this.DataContext; }
    }

  #endregion Properties

  #region ISensorDiagnosticsView Implementation

  /// <summary>
  /// Gets or sets the sensor diagnostic record used to drive the display to show a past diagnostic record instead of the current diagnostic record.
  /// </summary>
  /// <value>The sensor diagnostic record collected from the Garlavia Sc device.</value>
  public SensorDiagnosticRecord SelectedDiagnosticRecord
    {
    // The view holds no record of its own; reads and writes pass straight to the view model, whose
    // change handler rebuilds the display.
    get { return this.ViewModel.SelectedDiagnosticRecord; }
    set { this.ViewModel.SelectedDiagnosticRecord = value; }
    }

  #endregion ISensorDiagnosticsView Implementation
  }
}
