namespace Garlavia.Melmedor.AS950.Dialogs.ConnectDialog
{
	using System;
	using System.Collections.Specialized;
	using System.Linq;
	using Garlavia.Melmedor.AS950.Communications;
	using Garlavia.Melmedor.AS950.Properties;
	using Garlavia.Melmedor.Infrastructure.Comparables;
	using Garlavia.Melmedor.Infrastructure.Dialogs.ConnectInstrument;
	using Garlavia.Melmedor.Infrastructure.ViewModels;
	using Microsoft.Practices.Prism.Logging;
	using CommonServiceLocator;

	/// <summary>
	/// The AS950Connect dialog view model.
	/// </summary>
	public class ConnectAS950DialogViewModel : ViewModelBase, IInstrumentConnectSettingsViewModel
	{
		/*******************************************************************/
		/*  Public constructors                                            */
		/*******************************************************************/

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectAS950DialogViewModel"/> class. 
		/// </summary>
		public ConnectAS950DialogViewModel()
		{
			Logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
			AS950Connection = ServiceLocator.Current.GetInstance<IAS950Connection>();
			// Restores the last saved port. If that port is not in the list yet, FirstOrDefault
			// returns null and nothing is selected.
			this.SelectedPort = this.AvailablePorts.Where(x => x.PortName == Settings.Default.CurrentPortName).FirstOrDefault();
			// Subscribed after the first lookup so that ports which appear later can still pick up
			// the saved port name.
			this.AvailablePorts.CollectionChanged += this.OnAvailablePortsCollectionChanged;

			Logger.Log("Created ConnectAS950DialogViewModel.", Category.Debug, Priority.None);
		}

		/*******************************************************************/
		/*  Private properties                                             */
		/*******************************************************************/

		/// <summary>
		/// Gets or sets the Logger used to log this class.
		/// </summary>
		private ILoggerFacade Logger { get; set; }

		/// <summary>
		/// Gets or sets the AS950 Connection Service.
		/// </summary>
		private IAS950Connection AS950Connection { get; set; }

		/*******************************************************************/
		/*  Protected methods                                              */
		/*******************************************************************/

		/// <summary>
		/// The Dispose worker method.
		/// </summary>
		/// <param name="disposing">True to Dispose managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			// SaveSettings runs only on the first Dispose call, so repeated disposal writes the
			// settings only once.
			if (!this.Disposed)
			{
				this.SaveSettings();
			}

			// Need to do this after to be sure resources have been freed before the class is disposed.
			base.Dispose(disposing);
		}

		/*******************************************************************/
		/*  Private methods                                                */
		/*******************************************************************/

		/// <summary>
		/// The handler for when the AvailablePorts collection changes.
		/// </summary>
		/// <param name="sender">Who sent the event.</param>
		/// <param name="e">The arguments for the event.</param>
		private void OnAvailablePortsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Retries the saved port only while nothing is selected, and only when ports are
			// added. A port the user has chosen is never replaced, and removals are ignored.
			if (((this.SelectedPort == null) && (e.Action == NotifyCollectionChangedAction.Add)))
			{
				this.SelectedPort = this.AvailablePorts.Where(x => x.PortName == Settings.Default.CurrentPortName).FirstOrDefault();
			}
		}

		/// <summary>
		/// Save the dialog settings in the user configuration store.
		/// </summary>
		private void SaveSettings()
		{
			// With no selection, the previously saved name is kept, but Save still writes the
			// store.
			if (this.SelectedPort != null)
			{
				Settings.Default.CurrentPortName = this.SelectedPort.PortName;
			}

			Settings.Default.Save();
		}

		#region IInstrumentConnectSettingsViewModel implementation

		/*******************************************************************/
		/*  Public properties - IInstrumentConnectSettingsViewModel        */
		/*******************************************************************/

		/// <summary>
		/// Gets the PortNames that are available.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<CommunicationsPortComparable> AvailablePorts
		{
			get { return this.AS950Connection.AvailablePorts; }
		}

		/// <summary>
		/// Gets or sets the current port name.
		/// </summary>
		public CommunicationsPortComparable SelectedPort
		{
			get { return this.AS950Connection.SelectedPort; }
			set
			{
				// Changes after disposal are ignored, because the port is saved during Dispose.
				// Setting the same port again raises no events.
				if (this.Disposed || (this.AS950Connection.SelectedPort == value))
				{
					return;
				}

				this.AS950Connection.SelectedPort = value;
				this.OnPropertyChanged("SelectedPort");
				// Raised after PropertyChanged, so listeners of SettingsChanged see the new
				// SelectedPort.
				this.SettingsChangedHandler();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the selected virtual USB port is active.
		/// </summary>
		public bool IsVirtualUsb
		{
			// Is false when no port is selected.
			get { return (this.AS950Connection.SelectedPort != null) ? this.AS950Connection.SelectedPort.IsUsbSerial : false; }
		}

		/*******************************************************************/
		/*  Public events - IInstrumentConnectSettingsViewModel implementation */
		/*******************************************************************/

		/// <summary>
		/// Event to indicate the connect settings have changed.
		/// </summary>
		public event EventHandler<EventArgs> SettingsChanged;

		/// <summary>
		/// The worker method for the SettingChanged event.
		/// </summary>
		private void SettingsChangedHandler()
		{
			// Copied to a local so that a handler removed between the null check and the call
			// cannot cause a null invocation.
			EventHandler<EventArgs> handler = this.SettingsChanged;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/*******************************************************************/
		/*  Public methods - IInstrumentConnectSettingsViewModel implementation */
		/*******************************************************************/

		/// <summary>
		/// Method to check if the instrument is ready to connect.
		/// </summary>
		/// <returns>True if the connect can continue.</returns>
		public bool CanConnect()
		{
			// Connecting needs only a selected port; the port is not checked to be present or
			// free.
			return this.SelectedPort != null;
		}
		#endregion
	}
}
