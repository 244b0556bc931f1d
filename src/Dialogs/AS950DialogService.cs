using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Interop;
using Garlavia.Melmedor.AS950.Dialogs.ClearData;
using Garlavia.Melmedor.AS950.Dialogs.DownloadData;
using Garlavia.Melmedor.AS950.Dialogs.FirmwareUpdate;
using Garlavia.Melmedor.AS950.Dialogs.RestoreFactoryDefaults;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Properties;
using Microsoft.Practices.Prism.Logging;

namespace Garlavia.Melmedor.AS950.Dialogs
{
    /// <summary>The AS950 modal dialog service is responsible for instantiating, showing and closing
    ///   dialogs for the AS950 module.
    /// </summary>
    [Export(typeof(IAS950DialogService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AS950DialogService : IAS950DialogService
    {
        private readonly ILoggerFacade _logger;

        #region Constructors

        /// <summary>Constructs the service with the logger.</summary>
        /// <param name="logger">The logger to use for logging.</param>
        [ImportingConstructor]
        public AS950DialogService(ILoggerFacade logger)
        {
            _logger = logger;

            _logger.Log("AS950DialogService created successfully.", Category.Debug, Priority.None);
        }

        #endregion Constructors
        /// <summary>Shows the clear log records confirmation dialog.</summary>
        /// <param name="owner">The owner to set as the parent window of the dialog.  Optional.</param>
        public void ShowClearDataDialog(object owner)
        {
            _logger.Log("AS950DialogService.ShowClearDataDialog().", Category.Debug, Priority.None);

            // Create the dialog instance and its view model.
            ClearDataDialogView dlgView = new ClearDataDialogView();
            ClearDataDialogViewModel dlgViewModel = new ClearDataDialogViewModel();
            // The DataContext is set before the dialog is shown, so bindings resolve against the
            // view model when the window loads.
            dlgView.DataContext = dlgViewModel;


            // Register for the event that tells the view when to close the window.
            dlgViewModel.CloseWindowEvent += (sender, eventArgs) =>
                                                                                 {
                                                                                     // The close event may be raised off the UI thread.
                                                                                     // Close must run on the dialog's dispatcher, so the
                                                                                     // call is marshalled with a blocking Invoke when the
                                                                                     // current thread is not the dialog's.
                                                                                     if (dlgView.Dispatcher.CheckAccess())
                                                                                         dlgView.Close();
                                                                                     else
                                                                                         dlgView.Dispatcher.Invoke(() => dlgView.Close());
                                                                                 };

            // The owner is optional. Anything that is not a Window, including null, leaves the
            // dialog unowned instead of throwing.
            Window ownerWindow = owner as Window;
            if (ownerWindow != null)
                dlgView.Owner = ownerWindow;

            // ShowDialog blocks until the dialog closes. The finally block disposes the view model
            // even if showing the dialog throws.
            try
            {
                dlgView.ShowDialog();
            }
            finally
            {
                dlgViewModel.Dispose();
            }
        }

        /// <summary>Shows the download dialog.</summary>
        /// <param name="owner">The owner to set as the parent window of the dialog.  Optional.</param>
        /// <param name="allowFileOpen">True to allow file open, false to prevent file open.</param>
        public void ShowDownloadDialog(object owner, bool allowFileOpen)
        {
            _logger.Log("AS950DialogService.ShowDownloadDialog().", Category.Debug, Priority.None);

            // Create the dialog instance and its view model.
            DownloadDataDialogView dlgView = new DownloadDataDialogView();
            DownloadDataDialogViewModel dlgViewModel = new DownloadDataDialogViewModel(allowFileOpen);
            dlgView.DataContext = dlgViewModel;

            // Register for the event that tells the view when to close the window.
            dlgViewModel.CloseWindowEvent += (sender, eventArgs) =>
                {
                    // This follows the same dispatcher rule as the clear data dialog: the close
                    // may be requested from any thread.
                    if (dlgView.Dispatcher.CheckAccess())
                        dlgView.Close();
                    else
                        dlgView.Dispatcher.Invoke(() => dlgView.Close());
                };

            Window ownerWindow = owner as Window;
            if (ownerWindow != null)
                dlgView.Owner = ownerWindow;


            // This call blocks until the view model raises CloseWindowEvent or the user closes the
            // window.
            dlgView.ShowDialog();
        }

        /// <summary>Shows the firmware update dialog.</summary>
        /// <param name="owner">The owner to set as the parent window of the dialog.  Optional.</param>
        public void ShowFirmwareUpdateDialog(object owner)
        {
            _logger.Log("AS950DialogService.ShowFirmwareUpdateDialog().", Category.Debug, Priority.None);

            // Create the dialog instance and its view model.
            FirmwareUpdateDialogView dlgView = new FirmwareUpdateDialogView();
            FirmwareUpdateDialogViewModel dlgViewModel = new FirmwareUpdateDialogViewModel();
            dlgView.DataContext = dlgViewModel;

            // Register for the event that tells the view when to close the window.
            dlgViewModel.CloseWindowEvent += (sender, eventArgs) =>
            {
                // Close is marshalled to the dialog's own dispatcher when the event arrives on
                // another thread.
                if (dlgView.Dispatcher.CheckAccess())
                    dlgView.Close();
                else
                    dlgView.Dispatcher.Invoke(() => dlgView.Close());
            };

            Window ownerWindow = owner as Window;
            if (ownerWindow != null)
                dlgView.Owner = ownerWindow;

            // The view model is disposed only after the modal loop has ended, so it stays alive
            // while the dialog can still use it.
            try
            {
                dlgView.ShowDialog();
            }
            finally
            {
                dlgViewModel.Dispose();
            }
        }

        /// <summary>Shows the restore factory defaults dialog.</summary>
        /// <param name="owner">The owner to set as the parent window of the dialog.  Optional.</param>
        public void ShowRestoreFactoryDefaultsDialog(object owner)
        {
            _logger.Log("AS950DialogService.ShowRestoreFactoryDefaultsDialog().", Category.Debug, Priority.None);

            // Create the dialog instance and its view model.
            RestoreFactoryDefaultsDialogView dlgView = new RestoreFactoryDefaultsDialogView();
            RestoreFactoryDefaultsDialogViewModel dlgViewModel = new RestoreFactoryDefaultsDialogViewModel();
            dlgView.DataContext = dlgViewModel;

            // Register for the event that tells the view when to close the window.
            dlgViewModel.CloseWindowEvent += (sender, eventArgs) =>
                {
                    // Completion and disconnect callbacks may arrive off the UI thread, so closing
                    // goes through the dialog's dispatcher.
                    if (dlgView.Dispatcher.CheckAccess())
                        dlgView.Close();
                    else
                        dlgView.Dispatcher.Invoke(() => dlgView.Close());
                };

            Window ownerWindow = owner as Window;
            if (ownerWindow != null)
                dlgView.Owner = ownerWindow;

            // The view model is disposed after the dialog closes, whether the restore succeeded,
            // failed or was cancelled.
            try
            {
                dlgView.ShowDialog();
            }
            finally
            {
                dlgViewModel.Dispose();
            }
        }
    }
}
