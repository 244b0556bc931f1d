/*
 * Runs a WPF dialog that updates AS950 firmware from .bin files kept in a configured folder. The
 * constructor gets its services, builds two filtered collection views, checks the folder setting
 * and asks the instrument for its descriptor. OnReadInstrumentDescriptorComplete then fills the
 * connected-device list and picks a device, and the SelectedDevice setter rescans the folder so
 * the file view shows only matching files, highest version first. UpdateCommand starts the
 * asynchronous update; its progress reports drive the status, percent and seconds properties, and
 * its completion shows a result box. IsInProgress gates all three commands and keeps the window
 * open when the connection manager reports a disconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.Services;
using Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using CommonServiceLocator;

namespace Garlavia.Melmedor.AS950.Dialogs.FirmwareUpdate
{
    public class FirmwareUpdateDialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Directory search patterns for firmware images, where '*' matches any run of characters
        /// and '?' exactly one. FindFirmwareFiles searches each pattern separately, so a file
        /// matching two patterns would be listed twice.
        /// </summary>
        private static readonly List<string> FileFilters = new List<string>
                                                               {
                                                                   "*_0_133_P??_AC_V*.bin"
                                                               };

        /// <summary>
        /// Taken from the connection manager's current Instrument when the dialog is built. The
        /// explicit cast throws at construction if that instrument is not an IAS950Connection.
        /// </summary>
        private readonly IAS950Connection _as950Connection;

        /// <summary>
        /// Devices reported present by the last descriptor read. OnReadInstrumentDescriptorComplete
        /// rebuilds it on every read, and FirmwareDeviceFilter checks against it.
        /// </summary>
        private readonly List<FirmwareDevice> _connectedDevices = new List<FirmwareDevice>();

        /// <summary>
        /// Backing list of FirmwareFileList. RefreshVersionList clears and refills it, sorted by
        /// descending Version.
        /// </summary>
        private readonly List<FirmwareFile> _discoveredFirmwareFiles = new List<FirmwareFile>();

        private readonly ICollectionView _deviceList;

        private readonly ICollectionView _firmwareFileList;

        /// <summary>
        /// Every device the dialog can offer. The constructor adds only the main instrument entry
        /// (SensorType.None). Descriptor reads copy these same objects into _connectedDevices, so a
        /// version written there shows through both lists.
        /// </summary>
        private readonly List<FirmwareDevice> _supportedDevices = new List<FirmwareDevice>();

        private bool _areSamplerSettingsToBeRestored;

        private DelegateCommand _cancelCommand;

        private DelegateCommand _browseFirmwareFolderCommand;

        private bool _isInProgress;

        /// <summary>
        /// Elapsed seconds shown during the reboot stage; null for every other progress stage.
        /// </summary>
        private int? _secondsCounter;

        private FirmwareDevice _selectedDevice;

        private FirmwareFile _selectedFirmwareFile;

        private string _statusMessage;

        private float _updatePctComplete;

        private bool _updatePctCompleteSupported;

        private DelegateCommand _updateCommand;

        #endregion


        #region Constructors

        /// <summary>
        /// Resolves the logger, connection manager, dialog service and settings from the global
        /// service locator. All four must be registered before the dialog is created.
        /// </summary>
        public FirmwareUpdateDialogViewModel()
        {
            AppLogger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            AppLogger.Log("Creating FirmwareUpdateDialogViewModel.", Category.Debug, Priority.None);
            InstrumentConnectionManager = ServiceLocator.Current.GetInstance<IInstrumentConnectionManager>();
            CommonDialog = ServiceLocator.Current.GetInstance<ICommonDialogService>();
            ApplicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
            _as950Connection = (IAS950Connection)InstrumentConnectionManager.Instrument;

            _supportedDevices.Add(new FirmwareDevice(Modbus.Garlavia.AS950.Enumerations.SensorType.None));
            // The device view hides any supported device that is not in _connectedDevices. It
            // therefore stays empty until the descriptor read completes.
            _deviceList = CollectionViewSource.GetDefaultView(_supportedDevices);
            _deviceList.Filter = FirmwareDeviceFilter;

            _firmwareFileList = CollectionViewSource.GetDefaultView(_discoveredFirmwareFiles);
            _firmwareFileList.Filter = FirmwareFileFilter;

            // Defaults to restoring sampler settings; the value is passed straight to
            // UpdateFirmware.
            AreSamplerSettingsToBeRestored = true;

            // Must run after both views and filters exist. Setting FirmwareFolder calls
            // RefreshVersionList, which refreshes FirmwareFileList. With no device selected yet,
            // that refresh finds no matching file and leaves SelectedFirmwareFile null.
            ValidateApplicationSettings();

            // An empty property name subscribes to every property of the manager through the weak
            // event manager, so the manager does not keep this view model alive. ReceiveWeakEvent
            // sorts the notifications by name.
            PropertyChangedEventManager.AddListener(InstrumentConnectionManager, this, String.Empty);

            var readInstrumentDescriptorCallback =
                new CompletionStatus<ReadInstrumentDescriptorPayload>(
                    OnReadInstrumentDescriptorComplete);
            // The read is asynchronous; device selection and the file list are filled only when
            // OnReadInstrumentDescriptorComplete runs.
            _as950Connection.ReadInstrumentDescriptor(readInstrumentDescriptorCallback);
        }

        #endregion


        #region Destructor

        /// <summary>
        /// The listener is removed only on the first explicit dispose; a finalizer-driven call
        /// skips it. The base class is still called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    PropertyChangedEventManager.RemoveListener(InstrumentConnectionManager, this, String.Empty);
                }
            }

            // Call base class implementation.
            base.Dispose(disposing);
        }

        #endregion


        #region Implementation of IWeakEventListener

        /// <summary>
        /// Only PropertyChanged notifications from the connection manager are acted on; any other
        /// argument type or sender returns false.
        /// </summary>
        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            var propertyChanged = e as PropertyChangedEventArgs;
            if (propertyChanged == null)
            {
                return false;
            }

            if (sender is IInstrumentConnectionManager)
            {
                switch (propertyChanged.PropertyName)
                {
                    // A null name means every property changed, so it is handled the same as a
                    // ConnectState change.
                    case null:
                    case "ConnectState":
                        OnPropertyChanged("InstrumentBusy");
                        ((DelegateCommand)BrowseFirmwareFolderCommand).RaiseCanExecuteChanged();
                        ((DelegateCommand)UpdateCommand).RaiseCanExecuteChanged();
                        ((DelegateCommand)CancelCommand).RaiseCanExecuteChanged();

                        // A disconnect closes the dialog unless an update is running. During an
                        // update, the wait continues until OnFirmwareUpdateComplete resets
                        // IsInProgress.
                        if ((sender as IInstrumentConnectionManager).ConnectState ==
                            ConnectState.Disconnected
                            && IsInProgress == false)
                        {
                            DoCloseWindow();
                        }
                        break;
                }
                // Every notification from the manager is reported as handled, including property
                // names that are ignored.
                return true;
            }

            return false;
        }

        #endregion


        #region Public Properties

        public bool AreSamplerSettingsToBeRestored
        {
            get { return _areSamplerSettingsToBeRestored; }
            set
            {
                _areSamplerSettingsToBeRestored = value;
                OnPropertyChanged("AreSamplerSettingsToBeRestored");
            }
        }

        private IApplicationSettings ApplicationSettings { get; set; }

        private ICommonDialogService CommonDialog { get; set; }

        /// <summary>
        /// Empty with no selection. The main instrument shows its stored version string, and a
        /// sensor always shows the unknown-version text.
        /// </summary>
        public string CurrentFirmwareVersion
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return String.Empty;
                }
                if (IsSensorDeviceSelected == false)
                {
                    return SelectedDevice.CurrentFirmwareVersion;
                }

                return Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_UnknowFirmwareVersion;
            }
        }

        public ICollectionView DeviceList
        {
            get { return _deviceList; }
        }

        public ICollectionView FirmwareFileList
        {
            get { return _firmwareFileList; }
        }

        public string FirmwareFilename
        {
            get
            {
                var firmwareFile = SelectedFirmwareFile;
                if (firmwareFile == null)
                {
                    return String.Empty;
                }

                return Path.GetFileName(firmwareFile.FileName);
            }
        }

        /// <summary>
        /// The folder lives in application settings under the key "AS950FirmwareFileFolder". The
        /// setter rescans the folder immediately, but the settings are written only by the separate
        /// SaveSettings calls.
        /// </summary>
        public string FirmwareFolder
        {
            get { return ApplicationSettings["AS950FirmwareFileFolder"]; }
            set
            {
                ApplicationSettings["AS950FirmwareFileFolder"] = value;
                RefreshVersionList();

                OnPropertyChanged("FirmwareFolder");
            }
        }

        public string FirmwareUpdateWarningText
        {
            get
            {
                if (IsSensorDeviceSelected == false)
                {
                    return Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_Warning_AllSamplerDataErased;
                }
                else
                {
                    return Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_Warning_AllSensorsUpdated;
                }
            }
        }

        /// <summary>
        /// Any connection state other than Ready counts as busy, including Disconnected.
        /// </summary>
        public bool InstrumentBusy
        {
            get { return InstrumentConnectionManager.ConnectState != ConnectState.Ready; }
        }

        private ILoggerFacade AppLogger { get; set; }

        private IInstrumentConnectionManager InstrumentConnectionManager { get; set; }

        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                // There is no equality check, so every assignment requeries all three commands,
                // because each of their enabled checks reads this flag.
                _isInProgress = value;
                OnPropertyChanged("IsInProgress");

                ((DelegateCommand)BrowseFirmwareFolderCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)UpdateCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)CancelCommand).RaiseCanExecuteChanged();
            }
        }

        public bool IsSensorDeviceSelected
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return false;
                }

                // A SensorType.None device is the main instrument itself; any other type is a
                // sensor.
                return (SelectedDevice.DeviceType != Modbus.Garlavia.AS950.Enumerations.SensorType.None);
            }
        }

        public int? SecondsCounter
        {
            get { return _secondsCounter; }
            private set
            {
                if (_secondsCounter == value)
                {
                    return;
                }

                _secondsCounter = value;
                OnPropertyChanged("SecondsCounter");
            }
        }

        public FirmwareDevice SelectedDevice
        {
            get { return _selectedDevice; }
            // Assigning the current value returns early, so the dependent notifications and the
            // folder rescan happen only on a real change.
            set
            {
                if (_selectedDevice == value)
                {
                    return;
                }

                _selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("CurrentFirmwareVersion");
                OnPropertyChanged("IsSensorDeviceSelected");
                OnPropertyChanged("FirmwareUpdateWarningText");
                // FirmwareFileFilter reads SelectedDevice, so the file list is rebuilt and the top
                // matching file is preselected for the new device.
                RefreshVersionList();
            }
        }

        public FirmwareFile SelectedFirmwareFile
        {
            get { return _selectedFirmwareFile; }
            set
            {
                if (_selectedFirmwareFile == value)
                {
                    return;
                }

                // UpdateCommandEnabled needs a non-null file, so UpdateCommand is requeried after
                // the change.
                _selectedFirmwareFile = value;
                OnPropertyChanged("SelectedFirmwareFile");
                OnPropertyChanged("FirmwareFilename");
                ((DelegateCommand)UpdateCommand).RaiseCanExecuteChanged();
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage == value)
                {
                    return;
                }

                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public float UpdatePctComplete
        {
            get { return _updatePctComplete; }
            set
            {
                // There is no equality check, so every write-stage progress report raises a
                // notification even when the percentage repeats.
                _updatePctComplete = value;
                OnPropertyChanged("UpdatePctComplete");
            }
        }

        public bool UpdatePctCompleteSupported
        {
            get { return _updatePctCompleteSupported; }
            set
            {
                if (_updatePctCompleteSupported == value)
                {
                    return;
                }

                _updatePctCompleteSupported = value;
                OnPropertyChanged("UpdatePctCompleteSupported");
            }
        }

        #endregion

        #region Public Commands

        public ICommand BrowseFirmwareFolderCommand
        {
            get
            {
                // Created on first access and then reused. Each call site casts this property to
                // DelegateCommand to raise CanExecuteChanged on the same instance that the view
                // binds to.
                return _browseFirmwareFolderCommand
                       ?? (_browseFirmwareFolderCommand =
                           new DelegateCommand(BrowseFirmwareFolderCommandExecute, BrowseFirmwareFolderCommandEnabled));
            }
        }

        private void BrowseFirmwareFolderCommandExecute()
        {
            string firmwareFolder = FirmwareFolder;
            string title = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_SelectFolder_Titlebar_Text;
            // The current folder is passed by ref as the starting point. Only a confirmed dialog
            // writes the choice back, and that write triggers a rescan.
            if (CommonDialog.ShowBrowseForFolderDialog(ref firmwareFolder, title))
            {
                FirmwareFolder = firmwareFolder;
            }
        }

        private bool BrowseFirmwareFolderCommandEnabled()
        {
            return IsInProgress == false;
        }

        public ICommand UpdateCommand
        {
            get
            {
                return _updateCommand
                       ?? (_updateCommand =
                           new DelegateCommand(UpdateCommandExecute, UpdateCommandEnabled));
            }
        }

        /// <summary>
        /// Uses SelectedFirmwareFile without a null check; UpdateCommandEnabled keeps the command
        /// disabled while it is null.
        /// </summary>
        private void UpdateCommandExecute()
        {
            // Saving first persists the current folder before the instrument starts updating.
            ApplicationSettings.SaveSettings();
            // Firmware for the main instrument (SensorType.None) needs an explicit Yes to the
            // erase warning. Any other answer returns before anything is sent.
            if (SelectedFirmwareFile.DeviceType == Modbus.Garlavia.AS950.Enumerations.SensorType.None)
            {
                var title = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_EraseFiles_Warning_Titlebar_Text;
                var message = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_EraseFiles_Warning_Message;

                if (CommonDialog.ShowMessageBox(GetTopWindow(), message, title,
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // IsInProgress is set only on this path, which disables the commands and blocks
                // the close on disconnect for the whole update.
                IsInProgress = true;
            }

            var updateFirmwareCallback =
                new CompletionStatus<AS950ConnectionPayloadBase>(OnFirmwareUpdateComplete);
            var updateFirmwareProgress = new Progress<UpdateFirmwareProgress>(OnFirmwareUpdateProgress);
            // Completion is reported through OnFirmwareUpdateComplete and each stage through
            // OnFirmwareUpdateProgress.
            _as950Connection.UpdateFirmware(SelectedFirmwareFile, AreSamplerSettingsToBeRestored,
                                            updateFirmwareCallback, updateFirmwareProgress);
        }

        private bool UpdateCommandEnabled()
        {
            return (IsInProgress == false) && (SelectedFirmwareFile != null);
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelCommandExecute, CancelCommandEnabled));
            }
        }

        private void CancelCommandExecute()
        {
            // Persists the folder setting before closing.
            ApplicationSettings.SaveSettings();
            DoCloseWindow();
        }

        private bool CancelCommandEnabled()
        {
            return IsInProgress == false;
        }

        #endregion


        #region Helper Functions

        /// <summary>
        /// Returns an empty list for a missing folder, including a null or empty path, instead of
        /// letting GetFiles throw. Otherwise it searches only the top level of the folder, once per
        /// pattern.
        /// </summary>
        private static IEnumerable<string> FindFirmwareFiles(string path)
        {
            var searchFiles = new List<string>();
            if (Directory.Exists(path) == false)
            {
                return searchFiles;
            }
            searchFiles.AddRange(FileFilters.SelectMany(
                filter => Directory.GetFiles(path, filter, SearchOption.TopDirectoryOnly)));

            return searchFiles;
        }

        /// <summary>
        /// Rebuilds the discovered files, then reapplies the view filter and selects the first
        /// visible file.
        /// </summary>
        private void RefreshVersionList()
        {
            AppLogger.Log(String.Format("Checking for firmware in: '{0}'.", FirmwareFolder), Category.Info,
                          Priority.None);
            _discoveredFirmwareFiles.Clear();
            foreach (var firmwareFile in FindFirmwareFiles(FirmwareFolder))
            {
                AppLogger.Log(String.Format("Found: '{0}'.", Path.GetFileName(firmwareFile)), Category.Info,
                              Priority.None);
                _discoveredFirmwareFiles.Add(new FirmwareFile(firmwareFile));
            }
            // The comparison is reversed (y against x), so the highest Version comes first. For
            // example, files at versions 1.10 and 1.20 are ordered 1.20, 1.10.
            _discoveredFirmwareFiles.Sort((x, y) => y.Version.CompareTo(x.Version));

            FirmwareFileList.Refresh();
            try
            {
                // First() on the filtered view picks the highest version for the selected device.
                // It throws when nothing matches, including when no device is selected.
                SelectedFirmwareFile = FirmwareFileList.Cast<FirmwareFile>().First();
            }
            catch
            {
                // Any failure leaves no file selected, which keeps UpdateCommand disabled.
                SelectedFirmwareFile = null;
            }
        }

        /// <summary>
        /// The default folder is AS950\Firmware under the application folder.
        /// </summary>
        private void ValidateApplicationSettings()
        {
            var defaultFirmwareFolder = Path.Combine(DefaultSettings.GetApplicationFolder(), "AS950", "Firmware");
            if (ApplicationSettings.SettingExists("AS950FirmwareFileFolder") == false)
            {
                // A missing setting is first pointed at the default folder; the existence check
                // below then covers that folder too.
                FirmwareFolder = defaultFirmwareFolder;
            }
            // A stored folder that no longer exists is replaced by the default rather than
            // recreated. CreateDirectory does nothing if the default folder already exists.
            if (Directory.Exists(FirmwareFolder) == false)
            {
                try
                {
                    // Create default firmware folder.
                    Directory.CreateDirectory(defaultFirmwareFolder);
                    FirmwareFolder = defaultFirmwareFolder;
                    ApplicationSettings.SaveSettings();
                }
                catch (Exception ex)
                {
                    // A failed create is only logged, so the dialog still opens with the old
                    // folder and an empty file list.
                    AppLogger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Shows a supported device only when some connected device has the same DeviceType.
        /// </summary>
        private bool FirmwareDeviceFilter(object item)
        {
            var firmwareDevice = item as FirmwareDevice;
            return (firmwareDevice != null) &&
                   _connectedDevices.Any(d => d.DeviceType == firmwareDevice.DeviceType);
        }

        /// <summary>
        /// Shows no files until a device is selected, then only files whose DeviceType equals that
        /// device's type.
        /// </summary>
        private bool FirmwareFileFilter(object item)
        {
            if (SelectedDevice == null)
            {
                return false;
            }

            var firmwareFile = item as FirmwareFile;
            return (firmwareFile != null) &&
                   (firmwareFile.DeviceType == SelectedDevice.DeviceType);
        }

        #endregion


        #region Event Handlers

        /// <summary>
        /// Runs when the update finishes. It always clears the status and IsInProgress first, so
        /// the commands are enabled again even after a failure.
        /// </summary>
        private void OnFirmwareUpdateComplete(AS950ConnectionPayloadBase payload)
        {
            StatusMessage = String.Empty;
            IsInProgress = false;

            string title;
            string message;

            // On failure the dialog stays open after the error box so the user can retry or
            // cancel; on success it closes after the information box.
            if (payload.Exception != null)
            {
                title = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_UpdateFailure_Error_Titlebar_Text;
                message = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_UpdateFailure_Error_Message;
                CommonDialog.ShowMessageBox(GetTopWindow(), message, title,
                                            MessageBoxImage.Error);
                return;
            }

            AppLogger.Log("Firmware update completed successfully.", Category.Info, Priority.None);
            title = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_UpdateSuccess_Info_Titlebar_Text;
            message = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_UpdateSuccess_Info_Message;
            CommonDialog.ShowMessageBox(GetTopWindow(), message, title,
                                        MessageBoxImage.Information);
            DoCloseWindow();
        }

        /// <summary>
        /// Maps each update stage to the dialog fields. The percentage is visible only while the
        /// image is being written, the seconds counter only while rebooting, and unlisted stage
        /// types are ignored.
        /// </summary>
        private void OnFirmwareUpdateProgress(UpdateFirmwareProgress progress)
        {
            switch (progress.ConnectionTaskType)
            {
                case ConnectionTaskType.ReadingLoggerProgramSettings:
                    StatusMessage = Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_StatusMessage_ReadLoggerStatus;
                    SecondsCounter = null;
                    break;

                case ConnectionTaskType.WritingFirmwareToLogger:
                    UpdatePctCompleteSupported = true;
                    UpdatePctComplete = progress.PercentComplete;
                    StatusMessage =
                        Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_StatusMessage_WriteFirmwareImage;
                    SecondsCounter = null;
                    break;
                case ConnectionTaskType.RebootingLogger:
                    UpdatePctCompleteSupported = false;
                    StatusMessage =
                        progress.IsDetectingHardware
                            ? Resources.
                                  AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_Status_DetectingHardware
                            : Resources.
                                  AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_StatusMessage_Reboot;
                    // A counter value is shown only in this stage; every other handled stage
                    // resets it to null.
                    SecondsCounter = progress.ElapsedSeconds;
                    break;

                case ConnectionTaskType.ValidatingLoggerFirmware:
                    UpdatePctCompleteSupported = false;
                    StatusMessage =
                        Resources.
                            AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_Status_ValidateFirmwareUpdate;
                    SecondsCounter = null;
                    break;

                case ConnectionTaskType.InstrumentDescriptorRead:
                    // Assumes a device is still selected. "F2" formats with two decimals, so a
                    // version of 2.5 becomes "2.50". Raising the notification by hand is needed
                    // because only a property of the device object changed.
                    SelectedDevice.CurrentFirmwareVersion = progress.FirmwareVersion.ToString("F2");
                    OnPropertyChanged("CurrentFirmwareVersion");
                    SecondsCounter = null;
                    break;

                case ConnectionTaskType.WritingLoggerProgramSettings:
                    StatusMessage =
                        Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialogViewModel_StatusMessage_WriteProgramSettings;
                    SecondsCounter = null;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds _connectedDevices from the instrument descriptor and makes sure a connected
        /// device is selected.
        /// </summary>
        private void OnReadInstrumentDescriptorComplete(ReadInstrumentDescriptorPayload payload)
        {
            AppLogger.Log("OnReadInstrumentDescriptorComplete", Category.Info, Priority.None);
            _connectedDevices.Clear();
            if (payload.Exception != null)
            {
                AppLogger.Log(payload.Exception.ToString(), Category.Exception, Priority.High);
                // On a failed read the list stays cleared; a null name refreshes every binding,
                // and the selection and device view are left as they were.
                OnPropertyChanged(null);
                return;
            }

            // Single works because the constructor adds exactly one SensorType.None entry to
            // _supportedDevices.
            var firmwareDevice =
                _supportedDevices.Single(d => d.DeviceType == Modbus.Garlavia.AS950.Enumerations.SensorType.None);
            // For example, an application firmware version of 3.1 is stored as "3.10".
            firmwareDevice.CurrentFirmwareVersion =
                payload.InstrumentDescriptor.ApplicationFirmwareVersion.ToString("F2");
            // The list was just cleared, so this check always passes and the main instrument is
            // always present afterwards.
            if (_connectedDevices.All(d => d.DeviceType != Modbus.Garlavia.AS950.Enumerations.SensorType.None))
            {
                _connectedDevices.Add(firmwareDevice);
            }

            // Checks the two sensor ports, 0 and 1. A sensor type is added only if a supported
            // entry exists for it and it is not already connected, so two ports reporting the same
            // type add it once.
            for (byte port = 0; port < 2; port++)
            {
                var sensor = payload.InstrumentDescriptor.PortSensors[port];
                if (_supportedDevices.Any(d => d.DeviceType == sensor) &&
                    _connectedDevices.All(d => d.DeviceType != sensor))
                {
                    AppLogger.Log(String.Format("'{0}' is connected.", sensor), Category.Info, Priority.None);
                    _connectedDevices.Add(_supportedDevices.Single(d => d.DeviceType == sensor));
                }
            }

            // A selection that is no longer connected is dropped first, so the check below falls
            // back to the main instrument.
            if ((SelectedDevice != null)
                && _connectedDevices.All(d => d.DeviceType != SelectedDevice.DeviceType))
            {
                SelectedDevice = null;
            }
            if (SelectedDevice == null)
            {
                // Setting this also rescans the firmware folder for the newly selected type.
                SelectedDevice =
                    _connectedDevices.Single(d => d.DeviceType == Modbus.Garlavia.AS950.Enumerations.SensorType.None);
            }
            // Reapplies FirmwareDeviceFilter so the device list shows the rebuilt connected set.
            DeviceList.Refresh();

            // Raised explicitly because the selected device's version may have changed while
            // SelectedDevice kept the same object, and its setter then returns early.
            OnPropertyChanged("CurrentFirmwareVersion");
        }

        #endregion
    }
}
