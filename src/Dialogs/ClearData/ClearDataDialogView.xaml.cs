namespace Garlavia.Melmedor.AS950.Dialogs.ClearData
{
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// ClearDataDialogView.xaml interaction logic
	/// </summary>
	public partial class ClearDataDialogView : Window
	{
		/*******************************************************************/
		/*  Public constructors                                            */
		/*******************************************************************/

		/// <summary>
		/// Initializes a new instance of the <see cref="ClearDataDialogView"/> class. 
		/// </summary>
		public ClearDataDialogView()
		{
			this.InitializeComponent();
			this.ViewTitleBar.MouseDown += this.OnViewTitleBarMouseDown;
		}

		/*******************************************************************/
		/*  Private methods                                                */
		/*******************************************************************/

		/// <summary>
		/// Handler for the Mouse Down event.
		/// </summary>
		/// <param name="sender">The sender for the event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnViewTitleBarMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The click count is checked before the button, so a double-click with any button
			// restores the window instead of starting a drag.
			if (e.ClickCount == 2)
			{
				this.WindowState = WindowState.Normal;
			}
			else if (e.ChangedButton == MouseButton.Left)
			{
				// DragMove requires the left button to be down, which is why it is limited to the
				// left button.
				this.DragMove();
			}
		}
	}
}
