/*
 * Window code-behind that loads its markup and makes the title bar element behave like one: a
 * double click restores normal size, and a left press drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace Garlavia.Melmedor.AS950.Dialogs.RestoreFactoryDefaults
{
    /// <summary>Interaction logic for RestoreFactoryDefaultsDialogView.xaml</summary>
    public partial class RestoreFactoryDefaultsDialogView : Window
    {
        public RestoreFactoryDefaultsDialogView()
        {
            InitializeComponent();
            ViewTitleBar.MouseDown += OnViewTitleBarMouseDown;
        }

        private void OnViewTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Checked first so that a double click never starts a drag.
            if (e.ClickCount == 2)
            {
                WindowState = WindowState.Normal;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
