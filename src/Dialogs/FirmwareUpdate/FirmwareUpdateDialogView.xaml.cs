/*
 * Code-behind for a dialog window that is moved and restored through its own title bar element.
 * The constructor hooks the title bar's mouse handler; a double click restores the window and a
 * left press drags it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;

using Infralution.Localization.Wpf;

namespace Garlavia.Melmedor.AS950.Dialogs.FirmwareUpdate
{
    public partial class FirmwareUpdateDialogView : Window
    {
        ////=====================================================================

        public FirmwareUpdateDialogView()
        {
            this.InitializeComponent();

            // This must come after InitializeComponent, because ViewTitleBar only exists once the
            // XAML has been loaded.
            this.ViewTitleBar.MouseDown += this.OnViewTitleBarMouseDown;
        }

        ////=====================================================================

        #region Private Methods

        private void OnViewTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double click only sets Normal and never maximizes. DragMove is reached only for a
            // left button press, which WPF requires.
            if (e.ClickCount == 2)
                this.WindowState = System.Windows.WindowState.Normal;
            else if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        #endregion
    }
}
