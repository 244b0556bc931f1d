namespace Garlavia.Melmedor.AS950.Dialogs.ClearData
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Threading;

	using Microsoft.Practices.Prism.Commands;
	using Microsoft.Practices.Prism.Logging;
	using CommonServiceLocator;

	using Garlavia.Melmedor.AS950.Communications;
	using Garlavia.Melmedor.AS950.Communications.Payloads;
	using Garlavia.Melmedor.AS950.ClearData;
	using Garlavia.Melmedor.AS950.Exceptions;
	using Garlavia.Melmedor.Infrastructure.Communications;
	using Garlavia.Melmedor.Infrastructure.Properties;
	using Garlavia.Melmedor.Infrastructure.Services;
	using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
	using Garlavia.Melmedor.Infrastructure.ViewModels;

	/// <summary>
	/// The ClearDataDialog view model.
	/// </summary>
	public class ClearDataDialogViewModel : ViewModelBase
	{
		/*******************************************************************/
		/*  Public constructors                                            */
		/*******************************************************************/

		/// <summary>
		/// Initializes a new instance of the <see cref="ClearDataDialogViewModel"/> class. 
		/// </summary>
		public ClearDataDialogViewModel() : base()
		{
			this._logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
			this._logger.Log("Creating ClearDataDialogViewModel.", Category.Debug, Priority.None);

			this._commonDialog = ServiceLocator.Current.GetInstance<ICommonDialogService>();
			this._instrumentConnectionManager = ServiceLocator.Current.GetInstance<IInstrumentConnectionManager>();
			
			// Listens through the weak event manager, so the connection manager does not keep this
			// view model alive. An empty property name subscribes to every property change. The
			// listener is removed in Dispose.
			PropertyChangedEventManager.AddListener(this._instrumentConnectionManager, this, String.Empty);

			// DispatcherTimer ticks on the UI thread, so TimerTick can raise PropertyChanged for
			// bindings directly. One tick adds one second of elapsed time.
			this.Timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
			this.Timer.Tick += this.TimerTick;
		}

		/*******************************************************************/
		/*  Public properties                                              */
		/*******************************************************************/

		/// <summary>
		/// Gets or sets a value indicating whether or not to clear the datalog.
		/// </summary>
		public bool DatalogSelected
		{
			get { return this._datalogSelected; }
			set
			{
				if (this._datalogSelected == value)
				{
					return;
				}

				this._datalogSelected = value;
				this.OnPropertyChanged("DatalogSelected");
				
				// Update the state of the UI controls that depend on at least one item being checked.
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();

			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to clear the eventlog.
		/// </summary>
		public bool EventlogSelected
		{
			get { return this._eventlogSelected; }
			set
			{
				if (this._eventlogSelected == value)
				{
					return;
				}

				this._eventlogSelected = value;
				this.OnPropertyChanged("EventlogSelected");
				
				// Update the state of the UI controls that depend on at least one item being checked.
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();

			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to clear the alarmlog.
		/// </summary>
		public bool AlarmlogSelected
		{
			get { return this._alarmlogSelected; }
			set
			{
				if (this._alarmlogSelected == value)
				{
					return;
				}

				this._alarmlogSelected = value;
				this.OnPropertyChanged("AlarmlogSelected");
				
				// Update the state of the UI controls that depend on at least one item being checked.
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();

			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to clear the samplelog.
		/// </summary>
		public bool SamplelogSelected
		{
			get { return this._samplelogSelected; }
			set
			{
				if (this._samplelogSelected == value)
				{
					return;
				}

				this._samplelogSelected = value;
				this.OnPropertyChanged("SamplelogSelected");
				
				// Update the state of the UI controls that depend on at least one item being checked.
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();

			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether or not to clear the sensor diagnostics.
		/// </summary>
		public bool SensorDiagnosticsSelected
		{
			get { return this._sensorDiagnosticsSelected; }
			set
			{
				if (this._sensorDiagnosticsSelected == value)
				{
					return;
				}

				this._sensorDiagnosticsSelected = value;
				this.OnPropertyChanged("SensorDiagnosticsSelected");
				
				// Update the state of the UI controls that depend on at least one item being checked.
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();

			}
		}

		/// <summary>
		/// Gets the status message to display to the user.
		/// </summary>
		public string StatusMessage
		{
			get { return this._statusMessage; }
			private set
			{
				this._statusMessage = value;
				this.OnPropertyChanged("StatusMessage");
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the Clear Data Dialog is busy clearing things. 
		/// </summary>
		public bool IsInProgress
		{
			get { return this._isInProgress; }
			set
			{
				if (this._isInProgress == value)
				{
					return;
				}

				this._isInProgress = value;
				// Re-queries every command, so Clear, Cancel and the check buttons are all
				// disabled while a clear runs.
				this.OnPropertyChanged("IsInProgress");
				((DelegateCommand)this.ClearCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CancelCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.CheckAllCommand).RaiseCanExecuteChanged();
				((DelegateCommand)this.UncheckAllCommand).RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Gets the Dispatcher Timer to use to change the Status Timer.
		/// </summary>
		private DispatcherTimer Timer { get; set; }

		/// <summary>
		/// Gets or sets the value for the Status Timer.
		/// </summary>
		public int? StatusTimerValue 
		{
			get
			{
				// Values below 1 read as null so the elapsed time shows blank until the first
				// tick. For example, after three ticks it reads 3.
				return this._statusTimerValue < 1 ? (int?)null : this._statusTimerValue;
			}
			
			private set
			{
				// Null is stored as 0, which the getter reports as null again.
				if (value == null)
				{
					_statusTimerValue = 0;
				}
				else
				{
					_statusTimerValue = (int)value;
				}
				
				this.OnPropertyChanged("StatusTimerValue");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Status Timer is enabled.
		/// </summary>
		protected bool StatusTimerIsEnabled
		{
			private get
			{
				return this.Timer.IsEnabled;
			}
			
			set
			{
				// Setting the current state is a no-op. When StartNextTask re-enables the running
				// timer between tasks, the counter keeps counting, so it measures the whole run
				// rather than each log.
				if (this.Timer.IsEnabled == value)
				{
					return;
				}

				// Every start or stop resets the count, so stopping also blanks the displayed
				// time.
				this.StatusTimerValue = 0;
				this.Timer.IsEnabled = value;
			}
		}

		/// <summary>
		/// The timer tick operation to update the Status Timer.
		/// </summary>
		/// <param name="sender">Who send the event.</param>
		/// <param name="e">The argument for the event.</param>
		private void TimerTick(object sender, EventArgs e)
		{
			// Increments the raw field, because the getter turns 0 into null.
			this.StatusTimerValue = this._statusTimerValue + 1;
		}

		/*******************************************************************/
		/*  Protected methods                                              */
		/*******************************************************************/

		/// <summary>
		/// The Dispose worker method.
		/// </summary>
		/// <param name="disposing">True to Dispose managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (!this.Disposed)
			{
				if (disposing)
				{
					// Only on explicit disposal; pairs with the AddListener in the constructor.
					PropertyChangedEventManager.RemoveListener(this._instrumentConnectionManager, this, String.Empty);
					// A dialog closed during a clear leaves the timer running; it is stopped here.
					this.Timer.Stop();
					this.Timer.Tick -= this.TimerTick;
				}
			}

			// Need to do this after to be sure resources have been freed before the class is disposed.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Does generic anonymous event handling and dispatching.
		/// </summary>
		/// <param name="managerType">Type of the manager.</param>
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">EventArgs associated with event.</param>
		/// <returns>
		/// True if this WeakEventListener handled the event; 
		/// False otherwise. If this API returns true for an event, 
		/// WeakEventManager will not deliver the event to the WeakEventListener.
		/// </returns>
		public override bool ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
		{
			PropertyChangedEventArgs pce = e as PropertyChangedEventArgs;
			
			if (pce != null)
			{
				if (sender is IInstrumentConnectionManager)
				{
					switch (pce.PropertyName)
					{
						case null:
						case "":
						case "ConnectState":
							// A null or empty name means all properties changed, so ConnectState
							// is rechecked then too. A disconnect closes the dialog even in the
							// middle of a clear.
							if ((sender as IInstrumentConnectionManager).ConnectState == ConnectState.Disconnected)
							{
								// We aren't connected, close.
								this.DoCloseWindow();
							}
							
							break;
					}

					// Any property change from the manager counts as handled, whether or not it
					// caused a close.
					return true;
				}
			}

			// Events that are not property changes from the connection manager are reported as
			// unhandled.
			return false;
		}

		/// <summary>
		/// Handles the callback for Clear Data. Will update the status and then if no more items are in the queue dismiss the dialog.
		/// </summary>
		/// <param name="payload">The completion payload.</param>
		private void OnClearDataComplete(ClearDataPayload payload)
		{
			// The log name is used in both the error and the progress text.
			string name = payload.ClearDataType.GetName();
			
			// Check if there was an error.
			Exception error = payload.Exception;

			if (error != null)
			{
				// Only AS950Exception messages are appended; other errors show just the formatted
				// generic text. The remaining queued logs are not cleared, and the next Clear
				// rebuilds the queue.
				StringBuilder error_message = new StringBuilder(String.Format(Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_Error_StatusFmt, name));

				if (error is AS950Exception)
				{
					error_message.Append(String.Format(" {0}", error.Message));
				}

				this.StatusMessage = error_message.ToString();
			    // Stopping the timer also resets the elapsed time, leaving the error message as
			    // the only status shown.
			    this.StatusTimerIsEnabled = false;
				this.IsInProgress = false;

				return;
			}
			
			// Logs are cleared strictly one at a time. The next one starts only from the
			// successful completion of the previous one.
			if (this._taskQueue.Count > 0)
			{
				// Move on to next task
				this.StartNextTask();
			}
			else
			{
				// We are finished successfully, close the window.
				this._logger.Log("Clear data completed successfully.", Category.Info, Priority.None);
				this.StatusTimerIsEnabled = false;
				this.IsInProgress = false;

				this.StatusMessage = Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_Success_Message;
				
				// The message box is shown before the window closes, so the user confirms success
				// first.
				this._commonDialog.ShowMessageBox(GetTopWindow(), Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_Success_Message, Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_MessageBox_Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				
				this.DoCloseWindow();
			}
		}

		/// <summary>
		/// Starts the next task on the clear data queue, if the queue is not empty. If so, disable the CANCEL button.
		/// </summary>
		private void StartNextTask()
		{
			// Set before the request so that Clear and Cancel are disabled until the completion
			// callback or the catch clears it. Callers only call this with a non-empty queue.
			this.IsInProgress = true;
			this.StatusTimerIsEnabled = true;

			try
			{
				// Get the next item and start our clear.
				ClearDataType data_type = this._taskQueue.Dequeue();
				this.StatusMessage = string.Format(Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_StatusMessage_FormatString, data_type.GetName());
				// OnClearDataComplete receives both success and failure through the payload's
				// Exception.
				CompletionStatus<ClearDataPayload> status = new CompletionStatus<ClearDataPayload>(this.OnClearDataComplete);
				// Uses the connection saved by OnClearCommand when this run started.
				this._as950Connection.ClearData(data_type, status);
			}
			catch (AS950Exception aex)
			{
				// Only AS950Exception is caught here; any other exception leaves IsInProgress
				// true.
				this.StatusTimerIsEnabled = false;
				this._logger.Log(aex.ToString(), Category.Exception, Priority.High);
				this.StatusMessage = aex.Message;
				
				this._commonDialog.ShowMessageBox(GetTopWindow(), aex.Message, Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_MessageBox_Title, MessageBoxButton.OK, MessageBoxImage.Error);

				this.IsInProgress = false;
			}
		}

		/*******************************************************************/
		/*  Public commands                                                */
		/*******************************************************************/

		/// <summary>
		/// Gets the command to check all the clear data checkboxes.
		/// </summary>
		public ICommand CheckAllCommand
		{
			get { return this._checkAllCommand ?? (this._checkAllCommand = new DelegateCommand(this.OnCheckAllCommand, this.CheckAllCommandEnabled)); }
		}

		/// <summary>
		/// The method to call for the checked all command.
		/// </summary>
		private void OnCheckAllCommand()
		{
			this.DatalogSelected = true;
			this.EventlogSelected = true;
			this.AlarmlogSelected = true;
			this.SamplelogSelected = true;
			this.SensorDiagnosticsSelected = true;
		}
		
		/// <summary>
		/// The method to call to determine if the checked all command can execute.
		/// </summary>
		/// <returns>True if the checked all command can execute.</returns>
		private bool CheckAllCommandEnabled()
		{
			// Enabled only when idle and at least one box is unchecked.
			return (!this.IsInProgress && ((this.DatalogSelected == false) || (this.EventlogSelected == false) || 
				(this.AlarmlogSelected == false) || (this.SamplelogSelected == false) || (this.SensorDiagnosticsSelected == false)));
		}

		/// <summary>
		/// Gets the command to uncheck all the clear data checkboxes.
		/// </summary>
		public ICommand UncheckAllCommand
		{
			get { return this._uncheckAllCommand ?? (this._uncheckAllCommand = new DelegateCommand(this.OnUncheckAllCommand, this.UncheckAllCommandEnabled)); }
		}

		/// <summary>
		/// The method to call for the unchecked all command.
		/// </summary>
		private void OnUncheckAllCommand()
		{
			this.DatalogSelected = false;
			this.EventlogSelected = false;
			this.AlarmlogSelected = false;
			this.SamplelogSelected = false;
			this.SensorDiagnosticsSelected = false;
		}
		
		/// <summary>
		/// The method to call to determine if the unchecked all command can execute.
		/// </summary>
		/// <returns>True if the unchecked all command can execute.</returns>
		private bool UncheckAllCommandEnabled()
		{
			// Enabled only when idle and at least one box is checked.
			return (!this.IsInProgress && ((this.DatalogSelected == true) || (this.EventlogSelected == true) || 
				(this.AlarmlogSelected == true) || (this.SamplelogSelected == true) || (this.SensorDiagnosticsSelected == true)));
		}

		/// <summary>
		/// Gets the command to clear the requested items.
		/// </summary>
		public ICommand ClearCommand
		{
			get { return this._clearCommand ?? (this._clearCommand = new DelegateCommand(this.OnClearCommand, this.ClearCommandEnabled)); }
		}

		/// <summary>
		/// The method to call for the clear command.
		/// </summary>
		private void OnClearCommand()
		{
			// New save off the connection.
			this._as950Connection = this._instrumentConnectionManager.Instrument as IAS950Connection;
			// The connection is looked up again on each Clear, so a connection to another
			// instrument type is refused before anything is queued.
			if (this._as950Connection == null)
			{
				this._logger.Log("InstrumentConnectionManager.Instrument is not an AS950.", Category.Info, Priority.High);
				this._commonDialog.ShowMessageBox(GetTopWindow(), Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_NoConnectionError_Message, Resources.AS950_Dialogs_ClearData_ClearDataDialogViewModel_MessageBox_Title, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Clears any earlier error or success text before the new run.
			this.StatusMessage = String.Empty;

			// Always start fresh w/every selection of Clear for the Queue.
			this._taskQueue.Clear();

			// Build a list of the selected items to clear.
			if (this.DatalogSelected)
			{
				// The queue order is fixed here: measurements, events, alarms, samples, then
				// sensor diagnostics, whatever order the boxes were checked in.
				this._taskQueue.Enqueue(ClearDataType.MeasurementData);
			}

			if (this.EventlogSelected)
			{
				this._taskQueue.Enqueue(ClearDataType.EventData);
			}

			if (this.AlarmlogSelected)
			{
				this._taskQueue.Enqueue(ClearDataType.AlarmData);
			}

			if (this.SamplelogSelected)
			{
				this._taskQueue.Enqueue(ClearDataType.SampleData);
			}

			if (this.SensorDiagnosticsSelected)
			{
				this._taskQueue.Enqueue(ClearDataType.SensorDiagnosticData);
			}

			// If nothing is selected, nothing is sent and the dialog stays idle. Clear is still
			// enabled, because ClearCommandEnabled only checks IsInProgress.
			if (this._taskQueue.Count > 0)
			{
				this.StartNextTask();
			}
		}
		
		/// <summary>
		/// The method to call to determine if the clear command can execute.
		/// </summary>
		/// <returns>True if the clear command can execute.</returns>
		private bool ClearCommandEnabled()
		{
			return !this.IsInProgress;
		}

		/// <summary>
		/// Gets the command to close the dialog.
		/// </summary>
		public ICommand CancelCommand
		{
			get { return this._cancelCommand ?? (this._cancelCommand = new DelegateCommand(this.OnCancelCommand, this.CancelCommandEnabled)); }
		}

		/// <summary>
		/// The method to call for the cancel command.
		/// </summary>
		private void OnCancelCommand()
		{
			this.DoCloseWindow();
		}
		
		/// <summary>
		/// The method to call to determine if the cancel command can execute.
		/// </summary>
		/// <returns>True if the cancel command can execute.</returns>
		private bool CancelCommandEnabled()
		{
			// The dialog cannot be closed from Cancel while a clear runs; only a disconnect or
			// completion closes it then.
			return !this.IsInProgress;
		}
		
		/*******************************************************************/
		/*  Private properties                                             */
		/*******************************************************************/

		/// <summary>
		/// The Logger used to log this class.
		/// </summary>
		private readonly ILoggerFacade _logger;

		/// <summary>
		/// The common dialog service.
		/// </summary>
		private readonly ICommonDialogService _commonDialog;

		/// <summary>
		/// The instrument connection manager service.
		/// </summary>
		private readonly IInstrumentConnectionManager _instrumentConnectionManager;
		
		/// <summary>
		/// The AS950 Connection.
		/// </summary>
		private IAS950Connection _as950Connection;

		/// <summary>
		/// In internal storage location for DatalogSelected.
		/// </summary>
		private bool _datalogSelected;

		/// <summary>
		/// In internal storage location for EventlogSelected.
		/// </summary>
		private bool _eventlogSelected;

		/// <summary>
		/// In internal storage location for AlarmlogSelected.
		/// </summary>
		private bool _alarmlogSelected;

		/// <summary>
		/// In internal storage location for SamplelogSelected.
		/// </summary>
		private bool _samplelogSelected;

		/// <summary>
		/// In internal storage location for SensorDiagnosticsSelected.
		/// </summary>
		private bool _sensorDiagnosticsSelected;

		/// <summary>
		/// In internal storage location for StatusMessage.
		/// </summary>
		private string _statusMessage;

		/// <summary>
		/// In internal storage location for IsInProgress.
		/// </summary>
		private bool _isInProgress;


		/// <summary>
		/// In internal storage location for StatusTimerValue.
		/// </summary>
		private int _statusTimerValue;

		/// <summary>
		/// In internal storage location for CheckAllCommand.
		/// </summary>
		private ICommand _checkAllCommand;

		/// <summary>
		/// In internal storage location for UncheckAllCommand.
		/// </summary>
		private ICommand _uncheckAllCommand;

		/// <summary>
		/// In internal storage location for the ClearCommand.
		/// </summary>
		private ICommand _clearCommand;

		/// <summary>
		/// In internal storage location for the CancelCommand.
		/// </summary>
		private ICommand _cancelCommand;

		/// <summary>
		/// The internal task queue.
		/// </summary>
		private readonly Queue<ClearDataType> _taskQueue = new Queue<ClearDataType>();
	}
}
