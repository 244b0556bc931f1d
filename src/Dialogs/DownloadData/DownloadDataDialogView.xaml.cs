/*
 * Code-behind for the download dialog window. Double-clicking its title bar restores normal size,
 * and a left-button press on it drags the window.
 */
using System.Windows;
using System.Windows.Input;

namespace Garlavia.Melmedor.AS950.Dialogs.DownloadData
{
    /// <summary>
    /// Interaction logic for DownloadDataDialogView.xaml
    /// </summary>
    public partial class DownloadDataDialogView
    {
        public DownloadDataDialogView()
        {
            InitializeComponent();
            ViewTitleBar.MouseDown += OnViewTitleBarMouseDown;
        }

        private void OnViewTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click returns early, so it never starts a drag.
            if (e.ClickCount == 2)
            {
                WindowState = WindowState.Normal;
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }
    }
}
