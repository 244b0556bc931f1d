/*
 * Drives a dialog that asks the connected AS950 instrument to restore its factory defaults and
 * shows the progress. The constructor resolves the connection manager through the service locator,
 * takes its instrument as an AS950 connection, and listens weakly for the manager's property
 * changes. The restore command sets the in-progress flag, which disables both commands, then hands
 * a completion callback and a progress reporter to the connection. Completion closes the window on
 * success, or clears the flag and shows the exception message on failure. A disconnect closes the
 * window only when no restore is running.
 */
using System;
using System.ComponentModel;
using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;

namespace Garlavia.Melmedor.AS950.Dialogs.RestoreFactoryDefaults
{
    public class RestoreFactoryDefaultsDialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Guards both commands. While it is true, neither restore nor cancel can run, and a
        /// disconnect does not close the dialog.
        /// </summary>
        private bool _isRestoreFactoryDefaultsInProgress;
        private string _statusMessage;

        #endregion Fields

        #region Properties

        private IAS950Connection As950Connection { get; set; }
        private IInstrumentConnectionManager InstrumentConnectionManager { get; set; }
        public bool IsRestoreFactoryDefaultsInProgress
        {
            get { return _isRestoreFactoryDefaultsInProgress; }
            set
            {
                _isRestoreFactoryDefaultsInProgress = value;
                OnPropertyChanged("IsRestoreFactoryDefaultsInProgress");
                // Each command re-queries its can-execute state, so bound buttons enable or
                // disable as the flag flips.
                RestoreFactoryDefaultsCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        #endregion Properties

        #region Constructors

        public RestoreFactoryDefaultsDialogViewModel()
        {
            InstrumentConnectionManager = ServiceLocator.Current.GetInstance<IInstrumentConnectionManager>();
            // Set only here, so a later change of the manager's instrument is not picked up by
            // this view model.
            As950Connection = InstrumentConnectionManager.Instrument as IAS950Connection;

            // An empty property name subscribes to every property change from the manager,
            // delivered to ReceiveWeakEvent. The weak event manager lets this view model be
            // collected without unsubscribing.
            PropertyChangedEventManager.AddListener(InstrumentConnectionManager, this, string.Empty);

            RestoreFactoryDefaultsCommand = new DelegateCommand(RestoreFactoryDefaults, RestoreFactoryDefaultsCanExecute);
            CancelCommand = new DelegateCommand(Cancel, CancelCanExecute);
        }

        #endregion Constructors

        #region ICommand members

        public DelegateCommand CancelCommand { get; private set; }
        void Cancel()
        {
            DoCloseWindow();
        }
        bool CancelCanExecute()
        {
            return !IsRestoreFactoryDefaultsInProgress;
        }

        public DelegateCommand RestoreFactoryDefaultsCommand { get; private set; }
        void RestoreFactoryDefaults()
        {
            StatusMessage = string.Empty;
            // Set before the call so that both commands are already disabled when the connection
            // starts reporting progress or completion.
            IsRestoreFactoryDefaultsInProgress = true;

            CompletionStatus<AS950ConnectionPayloadBase> completionStatus =
                    new CompletionStatus<AS950ConnectionPayloadBase>(OnRestoreFactoryDefaultsComplete);
            // Progress<T> posts each report to the synchronization context captured at
            // construction, so when it is built on the UI thread the handler can set bound
            // properties.
            Progress<RestoreFactoryDefaultsProgress> progress =
                    new Progress<RestoreFactoryDefaultsProgress>(OnRestoreFactoryDefaultsProgress);

            As950Connection.RestoreFactoryDefaults(completionStatus, progress);
        }
        bool RestoreFactoryDefaultsCanExecute()
        {
            return !IsRestoreFactoryDefaultsInProgress;
        }

        #endregion ICommand members

        #region Private methods

        /// <summary>
        /// Success closes the dialog with the flag still true. Failure clears the flag so that
        /// restore can be retried or the dialog cancelled, and shows the exception text.
        /// </summary>
        private void OnRestoreFactoryDefaultsComplete(AS950ConnectionPayloadBase payload)
        {
            if (payload.Exception == null)
            {
                DoCloseWindow();
            }
            else
            {
                IsRestoreFactoryDefaultsInProgress = false;
                StatusMessage = payload.Exception.Message;
            }
        }

        /// <summary>
        /// Other task types leave the status text unchanged. For example, 12 elapsed seconds while
        /// rebooting produces the rebooting resource text with 12 appended.
        /// </summary>
        private void OnRestoreFactoryDefaultsProgress(RestoreFactoryDefaultsProgress progress)
        {
            switch (progress.ConnectionTaskType)
            {
                case ConnectionTaskType.RestoringFactoryDefaults:
                    StatusMessage = Resources.AS950_Dialogs_RestorefactoryDefaults_RestoreFactoryDefaultsDialogViewModel_StatusMessage_RestoringDefaults + progress.ElapsedSeconds;
                    break;
                case ConnectionTaskType.RebootingLogger:
                    StatusMessage = Resources.AS950_Dialogs_RestorefactoryDefaults_RestoreFactoryDefaultsDialogViewModel_StatusMessage_Rebooting + progress.ElapsedSeconds;
                    break;
            }
        }

        #endregion Private methods

        #region Weak event handlers

        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            PropertyChangedEventArgs pcea = e as PropertyChangedEventArgs;
            if (pcea == null)
                return false;

            if (sender is IInstrumentConnectionManager)
            {
                switch (pcea.PropertyName)
                {
                    // A null property name means all properties changed, so it is handled like a
                    // ConnectState change.
                    case null:
                    case "ConnectState":
                        if (((IInstrumentConnectionManager)sender).ConnectState == ConnectState.Disconnected)
                        {
                            if (!IsRestoreFactoryDefaultsInProgress)
                            {
                                // Do not close the dialog if restore factory defaults in progress.  The response
                                // to a disconnect in progress in that case will be to show an error and close
                                // the dialog.
                                DoCloseWindow();
                            }
                        }

                        break;
                }

                // Returning true tells the weak event manager the event was handled. Any other
                // sender or argument type returns false.
                return true;
            }

            return false;
        }

        #endregion
    }
}
