using System.Windows;

namespace Garlavia.Melmedor.AS950.Dialogs.ModbusMap
{
  /// <summary>
  /// Interaction logic for ModbusMapView.xaml
  /// </summary>
  public partial class ModbusMapView : Window
  {
    public ModbusMapView()
    {
      // Builds the controls declared in the XAML, including MapViewer, which stays null until this
      // runs.
      InitializeComponent();
    }
  }
}
