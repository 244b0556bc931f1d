/*
 * Drives the AS950 data download dialog. It keeps the download type, export type and folder
 * choices in application settings, starts a download on the connected instrument, and updates the
 * status from the progress and completion callbacks. When the download completes, the site file is
 * saved as a binary file in the data folder. If auto export is on, the data is also written as
 * delimited text with a custom header. IsDownloading gates both the Download and Close commands. A
 * weak listener on the connection manager closes the dialog when the instrument disconnects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using CommonServiceLocator;

using Infralution.Localization.Wpf;

using Modbus.Garlavia.AS950.DataLog;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.SiteFile;

using Garlavia.Melmedor.DataModel.Measurement.DataSets;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.ExtensionMethods;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.Services;
using Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings;
using Garlavia.Melmedor.Infrastructure.Services.Repository;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
using Garlavia.Melmedor.Infrastructure.ViewModels;

using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Converters;
using Garlavia.Melmedor.AS950.DownloadData;
using Garlavia.Melmedor.AS950.Exceptions;

namespace Garlavia.Melmedor.AS950.Dialogs.DownloadData
{
    public class DownloadDataDialogViewModel : ViewModelBase
    {
        #region Fields

        private readonly ILoggerFacade _logger;
        private readonly ICommonDialogService _commonDialog;
        private readonly IApplicationSettings _applicationSettings;
        private readonly IInstrumentConnectionManager _instrumentConnectionManager;

        /// <summary>
        /// Decides whether closing may open the downloaded file in the data view. It is set from
        /// the constructor argument.
        /// </summary>
        private bool _allowFileOpen;

        /// <summary>
        /// Full path of the last saved binary file. It is cleared each time a download starts, so
        /// Close opens only a file saved by the latest download.
        /// </summary>
        private string _downloadedFile;
        private bool _isDownloading;
        private float _downloadPctComplete;
        private string _statusMessage;

        #endregion

        #region Constructors

        public DownloadDataDialogViewModel(bool allowFileOpen)
        {
            _allowFileOpen = allowFileOpen;

            // All services come from the service locator, so the locator must be configured before
            // this view model is created.
            _logger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            _logger.Log("Creating DownloadDataDialogViewModel.", Category.Debug, Priority.None);

            _commonDialog = ServiceLocator.Current.GetInstance<ICommonDialogService>();
            _applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
            _instrumentConnectionManager = ServiceLocator.Current.GetInstance<IInstrumentConnectionManager>();

            // Listens for every property name through the weak event manager, so the connection
            // manager holds no strong reference to this view model. ReceiveWeakEvent handles the
            // events, and Dispose removes the listener.
            PropertyChangedEventManager.AddListener(_instrumentConnectionManager, this, string.Empty);

            // Runs after the services are resolved because it reads and writes the settings store
            // through the properties below, filling in defaults before the view binds to them.
            ValidateApplicationSettings();
        }

        #endregion

        #region Properties

        public bool AllowFileOpen
        {
            get
            {
                return _allowFileOpen;
            }
            set
            {
                _allowFileOpen = value;
                OnPropertyChanged("AllowFileOpen");
            }
        }

        /// <summary>
        /// The setting is stored as text. ValidateApplicationSettings writes False when the key is
        /// missing, so a fresh install reads false.
        /// </summary>
        public bool OpenDownloadedFile
        {
            get
            {
                return Convert.ToBoolean(_applicationSettings["OpenFileAfterDownload"]);
            }
            set
            {
                _applicationSettings["OpenFileAfterDownload"] = Convert.ToString(value);
                OnPropertyChanged("OpenDownloadedFile");
            }
        }

        public string DownloadedFile
        {
            get 
            {
                return _downloadedFile;
            }
            set 
            {
                _downloadedFile = value; 
                OnPropertyChanged("DownloadedFile"); 
            }
        }

        /// <summary>
        /// Stored as decimal text and cast to DownloadType when a download starts, so the number
        /// must follow that enum's values.
        /// </summary>
        public int SelectedDownloadType
        {
            get
            {
                return Convert.ToInt32(_applicationSettings["AS950DownloadType"]);
            }
            set
            {
                _applicationSettings["AS950DownloadType"] = string.Format("{0}", value);
                OnPropertyChanged("SelectedDownloadType");
            }
        }

        public string DataFolder
        {
            get
            {
                return _applicationSettings["DataFileFolder"];
            }
            set
            {
                // A folder that does not exist is ignored: the old setting stays and no change
                // notification is raised. This is why ValidateApplicationSettings creates a folder
                // before assigning it.
                if (!Directory.Exists(value))
                    return;

                _applicationSettings["DataFileFolder"] = value;
                OnPropertyChanged("DataFolder");
            }
        }

        public string AutoExportFolder
        {
            get
            {
                return _applicationSettings["ExportFolder"];
            }
            set
            {
                if (!Directory.Exists(value))
                    return;

                _applicationSettings["ExportFolder"] = value;
                OnPropertyChanged("AutoExportFolder");
            }
        }

        public bool AutoExportEnabled
        {
            get
            {
                return Convert.ToBoolean(_applicationSettings["AutoExportEnabled"]);
            }
            set
            {
                _applicationSettings["AutoExportEnabled"] = Convert.ToString(value);
                OnPropertyChanged("AutoExportEnabled");
            }
        }

        /// <summary>
        /// Compared with the private ExportType enum. The value 1 gives comma-style CSV, and any
        /// other value gives tab-separated output with a .tsv extension.
        /// </summary>
        public int SelectedExportType
        {
            get
            {
                return Convert.ToInt32(_applicationSettings["AS950ExportType"]);
            }
            set
            {
                _applicationSettings["AS950ExportType"] = string.Format("{0}", value);
                OnPropertyChanged("SelectedExportType");
            }
        }

        public bool IsDownloading 
        {
            get 
            { 
                return _isDownloading; 
            }
            // Each change re-queries Download and Close, whose CanExecute both return the negation
            // of this flag, so the view disables them while a transfer runs.
            private set 
            {
                _isDownloading = value; 
                OnPropertyChanged("IsDownloading");
                ((DelegateCommand)DownloadCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)CloseCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Percentage from 0 to 100, computed by OnDownloadProgress.
        /// </summary>
        public float DownloadPctComplete
        {
            get 
            {
                return _downloadPctComplete;
            }
            private set 
            {
                _downloadPctComplete = value;
                OnPropertyChanged("DownloadPctComplete"); 
            }
        }

        public string StatusMessage
        {
            get 
            {
                return _statusMessage;
            }
            private set 
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage"); 
            }
        }

        #endregion

        #region Weak Event Handling

        protected override void Dispose(bool disposing)
        {
            // The Disposed guard limits listener removal to the first disposing call. The base
            // Dispose runs every time.
            if (!Disposed)
            {
                if (disposing)
                {
                    // Remove event listening.
                    PropertyChangedEventManager.RemoveListener(_instrumentConnectionManager, this, string.Empty);
                }
            }

            base.Dispose(disposing);
        }

        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            PropertyChangedEventArgs eventArg = e as PropertyChangedEventArgs;

            // Anything that is not a property change is reported as unhandled.
            if (eventArg == null)
            {
                return false;
            }

            if (sender is IInstrumentConnectionManager)
            {
                switch (eventArg.PropertyName)
                {
                    // A null or empty property name means all properties changed, so the connect
                    // state is checked then as well.
                    case null:
                    case "":
                    case "ConnectState":
                        // Only the Disconnected state closes the dialog; other states are ignored.
                        if ((sender as IInstrumentConnectionManager).ConnectState == ConnectState.Disconnected)
                        {
                            DoCloseWindow();
                        }
                        break;
                }

                // Every property-change event from a connection manager counts as handled,
                // whichever property changed.
                return true;
            }

            return false;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Fills in missing download type, export type and open-after-download settings. It then
        /// makes sure the data and export folders exist, falling back to the default data folder
        /// and an Export subfolder inside it, and saves the settings.
        /// </summary>
        private void ValidateApplicationSettings()
        {
            var defaultFolder = DefaultSettings.GetDefaultDataFolder();

            if (!_applicationSettings.SettingExists("AS950DownloadType"))
            {
                // Setting the property writes "0" to the store, and the getter later parses it
                // back.
                SelectedDownloadType = 0;
            }

            if (!_applicationSettings.SettingExists("AS950ExportType"))
            {
                SelectedExportType = 0;
            }

            if (!_applicationSettings.SettingExists("OpenFileAfterDownload"))
            {
                OpenDownloadedFile = false;
            }

            // Check the DataFileFolder setting.
            if(!Directory.Exists(DataFolder))
            {
                // Set the Default Data folder if not there already.
                try
                {
                    // The directory is created first because the DataFolder setter ignores paths
                    // that do not exist.
                    Directory.CreateDirectory(defaultFolder);

                    DataFolder = defaultFolder;
                }
                catch (Exception ex)
                {
                    // A failure is only logged. DataFolder keeps its missing path, and a later
                    // save then fails with its own message.
                    _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }

            // Check the ExportFolder
            if (!Directory.Exists(AutoExportFolder))
            {
                // Set the Export folder within the default data folder.
                var exportFolder = Path.Combine(defaultFolder, "Export");

                try
                {
                    // The export folder goes under the default data folder, even when DataFolder
                    // points somewhere else.
                    Directory.CreateDirectory(exportFolder);
                    AutoExportFolder = exportFolder;
                }
                catch (Exception ex)
                {
                    _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }

            // Saved here so that the defaults written above persist even if no download is ever
            // run.
            _applicationSettings.SaveSettings();
        }

        /// <summary>
        /// Function to save the downloaded data to a file.
        /// 
        /// The downloaded data is saved as Binary SiteFile format.
        /// The downloaded data is saved in TSV/CSV format (if selected).
        /// </summary>
        /// <param name="instrumentTime"></param>
        /// <param name="siteFile"></param>
        private void SaveDownloadedData(DateTime instrumentTime, ISiteFile siteFile)
        {
            // Works in two stages with separate error messages. The binary save must come first
            // because the baseFileName it builds also names the export file.
            StatusMessage = Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_SaveDownloadData_Message;
            string baseFileName;
            try
            {
                var siteName = FileAndPathNameHelper.StringToFileName(siteFile.InstrumentDescriptor.SiteId, '%');
                // The name is "AS950_", then the converted site id, then the instrument time in
                // yyyyMMdd_HHmmss form. Two downloads with the same site and the same instrument
                // second therefore get the same name.
                baseFileName = string.Format("AS950_{0}_{1:yyyyMMdd_HHmmss}", siteName, instrumentTime);
                var theFileExtension = string.Format(".{0}", DataFiles.DataFileType.FileExtensionAS9);
                var fileName = Path.Combine(DataFolder, baseFileName + theFileExtension);

                siteFile.SaveFile(fileName);

                // Set only after SaveFile returns, so a failed save leaves DownloadedFile empty
                // and Close then opens nothing.
                DownloadedFile = fileName;

                _logger.Log(string.Format("Data file saved: '{0}'.", fileName), Category.Info, Priority.None);
            }
            catch (Exception ex)
            {
                // Any failure, such as a bad folder, is wrapped in an AS950Exception.
                // OnDownloadCompletion catches it and shows the message.
                throw new AS950Exception(Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_SaveDownloadData_Error_UnexpectedAS9DownloadFailure,
                   "Could not save downloaded data to a file.  " +
                   "Several things can cause this problem. Please check that you have a valid save folder selected and try again. " +
                   "If the problem persists, please contact Technical Support.", ex);
            }

            // If auto export is enabled...
            FileStream fs = null;
            try
            {
                // With auto export off, the method ends after the binary save.
                if (AutoExportEnabled)
                {
                    StatusMessage = Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_ExportData;

                    // Example: CSV on a culture whose decimal separator is "," ends up with ";"
                    // separators and a .csv extension. TSV always uses a tab.
                    var columnSeparator = SelectedExportType == (int)ExportType.Csv ? "," : "\t";

                    var theFileExtension = SelectedExportType == (int)ExportType.Csv ? ".csv" : ".tsv";

                    var fileName = Path.Combine(AutoExportFolder, baseFileName + theFileExtension);

                    // If User's system is set to a locale using "," as the decimal separator and setting 
                    // the export type to "Delimited .CSV (Windows)" the column separator must be changed.
                    if (SelectedExportType == (int)ExportType.Csv && CultureManager.UICulture.NumberFormat.NumberDecimalSeparator == ",")
                    {
                        columnSeparator = ";";
                    }

                    // Create channel info tuple for call to siteFile.ExportData.
                    var channelList = new List<Tuple<ChannelSourceType, ChannelType>>();

                    // Get a list of logged channels from the current SiteFile.
                    var loggedChannels = siteFile.GetLoggedChannelInformation();

                    // Iterate over the logged channel list.
                    foreach (var channelInfo in new List<ILoggedChannelInformation>(loggedChannels))
                    {
                        // Remove channels that have no recorded data.
                        if (channelInfo.DataChannel.DataRecords.Count <= 0)
                        {
                            // The loop runs over a copy, so channels with no records can be
                            // removed from loggedChannels. The header loop below then lists only
                            // channels that have data.
                            loggedChannels.Remove(channelInfo);
                            continue;
                        }

                        // Create a list of channel source and parameter types for export data call.
                        channelList.Add(new Tuple<ChannelSourceType, ChannelType>(channelInfo.ChannelSource, channelInfo.ChannelParameter));
                    }

                    var headerStringBuilder = new StringBuilder { Length = 0 };

                    // The instrument type header column is added only when at least one channel
                    // has data.
                    if (channelList.Count > 0)
                    {
                        // Add "Instrument Type" column header.
                        var instrumentTypeName = Resources.ResourceManager.GetString("Modbus_Garlavia_AS950_DataLog_DataLogExporter_InstrumentType_Abbreviation", CultureManager.UICulture);
                        headerStringBuilder.Append(instrumentTypeName);
                        headerStringBuilder.Append(columnSeparator);
                    }

                    // Iterate over the list of logged channels and add them to the header string
                    // with optional Measure Unit name where applicable.
                    for (var i = 0; i < loggedChannels.Count; ++i)
                    {
                        var channelInfo = loggedChannels[i];
                        // Each header cell is the channel's short name. When the user unit is
                        // known and is not the pH display type, " (unit)" is added, giving "name
                        // (unit)".
                        var channelType = ChannelTypeConverters.GetChannelType(channelInfo);

                        headerStringBuilder.Append(channelType.GetShortName());

                        // Append the measure unit that when used.
                        if (channelInfo.UserUnit != UnitType.Unknown
                            && channelInfo.UserUnit != UnitType.PhPfDisplayType)
                        {
                            // Append the units of measure to the parameter name
                            headerStringBuilder.Append(" (");
                            var unitType = MeasurementUnitConverter.GetUnitType(channelInfo.UserUnit);
                            headerStringBuilder.Append(unitType.GetShortName());
                            headerStringBuilder.Append(")");
                        }

                        // Append column separator that is next token, except on last.
                        if (i != loggedChannels.Count - 1)
                        {
                            // No separator follows the last channel, so the header line ends
                            // straight in the newline.
                            headerStringBuilder.Append(columnSeparator);
                        }
                    }

                    // Open a streamWriter to the Exported data file.
                    fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    // The stream is opened with FileMode.Create, so an existing export of the same
                    // name is replaced. Text is written as UTF-8.
                    var sw = new StreamWriter(fs, Encoding.UTF8);

                    // Add new line for data to be appended after header.
                    headerStringBuilder.Append(Environment.NewLine);

                    // Add the custom column headers
                    sw.Write(headerStringBuilder.ToString(), 0, headerStringBuilder.Length);

                    // Data rows follow the header and use the same separator and newline, metric
                    // units, and the UI culture's full date-time pattern.
                    siteFile.ExportData(sw, columnSeparator, Environment.NewLine, null,
                        DataUnitType.Metric,
                        CultureManager.UICulture,
                        CultureManager.UICulture.DateTimeFormat.FullDateTimePattern,
                        false);

                    // Flush the memory buffer to ensure data integrity... file access
                    sw.Flush();
                    // The writer is flushed before the stream, so buffered text reaches the file
                    // before it closes.
                    fs.Flush();
                    fs.Close();

                    _logger.Log(string.Format("Export file saved: '{0}'.", fileName), Category.Info, Priority.None);
                }
            }
            catch (Exception ex)
            {
                // A failed export releases its file.
                if (fs != null)
                {
                    // The stream is closed before the wrapping exception is thrown. Whatever was
                    // already written stays on disk.
                    fs.Close();
                }
                throw new AS950Exception(Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_ExportData_Error_UnexpectedExportFailure,
                        "Could not export data to a file. " +
                        "Several things can cause this problem. " +
                        "Please check that you have a valid save location selected and try again.", ex);
            }
        }

        /// <summary>
        /// Loads a file into the repository and switches the main view to data mode. It returns
        /// quietly if the file is gone, and errors are logged rather than thrown.
        /// </summary>
        private void OpenFileInDataView(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            // The wait cursor is cleared in finally, even when loading fails.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                _logger.Log(string.Format("Opening downloaded file: '{0}'", fileName), Category.Info, Priority.None);

                var repositoryManager = ServiceLocator.Current.GetInstance<IRepositoryManager>();
                if (!repositoryManager.IsConnected)
                {
                    // Connects the in-memory repository only when none is connected yet.
                    repositoryManager.Connect("MemoryRepository");
                }

                string fileType = Path.GetExtension(fileName);
                if (fileType != null)
                {
                    // The loader is resolved by the extension without its dot, in lower case. For
                    // example, "Data.CSV" gives "csv".
                    var fileSuffix = fileType.Substring(1).ToLower(CultureInfo.GetCultureInfo("en-US"));
                    var dataFileLoader = ServiceLocator.Current.GetInstance<IDataFileLoader>(fileSuffix);

                    // By default this will create a new Data Set.
                    dataFileLoader.LoadFile(fileName, repositoryManager, true, _logger);
                }

                // Tell the main view to display data mode.
                var changeMode = ServiceLocator.Current.GetInstance<ICommand>("MainView_Data");
                // The main view's data mode command is looked up by name and run only if it can
                // execute.
                if (changeMode.CanExecute(null))
                    changeMode.Execute(null);
            }
            catch (Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region DownloadCommand

        private ICommand _downloadCommand;

        /// <summary>
        /// Gets the command that downloads the logged data.
        /// </summary>
        public ICommand DownloadCommand
        {
            get
            {
                // Created once on first access. The IsDownloading setter casts it to
                // DelegateCommand to raise CanExecuteChanged.
                return _downloadCommand
                    ?? (_downloadCommand = new DelegateCommand(DownloadExecute, OnDownloadCommandEnabled));
            }
        }

        private bool OnDownloadCommandEnabled()
        {
            return !IsDownloading;
        }

        /// <summary>
        /// IsDownloading is set first so Download and Close stay disabled until
        /// OnDownloadCompletion clears it, or until the start fails. Settings are saved before the
        /// transfer starts. Only an AS950Exception is caught here: it is logged, shown in
        /// StatusMessage, and rethrown.
        /// </summary>
        private void DownloadExecute()
        {
            // Set before any check, so the command is disabled and cannot start a second transfer.
            IsDownloading = true;
            StatusMessage = string.Empty;
            DownloadedFile = string.Empty;

            var instrumentConnection = _instrumentConnectionManager.Instrument as IAS950Connection;

            // Assure that instrument is connected.
            if (instrumentConnection == null)
            {
                // The flag is cleared before throwing, so the commands become enabled again when
                // no AS950 instrument is connected.
                IsDownloading = false;
                throw new NoNullAllowedException("Instrument Connection Manager's Instrument field is null.");
            }

            try
            {
                // Settings are saved before the transfer, so the chosen types and folders persist
                // even if the download fails.
                _applicationSettings.SaveSettings();

                var completionCallback = new CompletionStatus<DownloadDataPayload>(OnDownloadCompletion);
                var progressCallback = new Progress<FileTransferProgress>(OnDownloadProgress);

                // Starts the transfer. Progress and completion come back later through the two
                // callbacks. The stored download type is cast to DownloadType here.
                instrumentConnection.DownloadData((DownloadType)SelectedDownloadType, completionCallback, progressCallback);
            }
            catch (AS950Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                StatusMessage = ex.Message;
                IsDownloading = false;
                // Rethrown after the status and flag are updated, so the caller also sees the
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Called when the instrument reports completion. Only a successful save closes the dialog.
        /// After an AS950Exception the dialog stays open and shows the error so the user can
        /// download again.
        /// </summary>
        private void OnDownloadCompletion(DownloadDataPayload payload)
        {
            _logger.Log("Download completed successfully.", Category.Info, Priority.None);

            var retryDownload = true;

            try
            {
                SaveDownloadedData(payload.InstrumentTime, payload.SiteFileContents);
                StatusMessage = Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_DownloadSuccess;
                retryDownload = false;
            }
            catch (AS950Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                StatusMessage = ex.Message;
            }
            finally
            {
                // Cleared in finally, so the Download and Close commands are enabled again whether
                // or not the save succeeded.
                IsDownloading = false;

                // CanExecute is checked after the flag was cleared, so it passes. Close may then
                // open the new file.
                if (!retryDownload && CloseCommand.CanExecute(null))
                {
                    CloseCommand.Execute(null);
                }
            }
        }

        private void OnDownloadProgress(FileTransferProgress progress)
        {
            if (progress.IsBytesTransferredSet && progress.IsTotalBytesToTransferSet)
            {
                // A total of zero would divide by zero, so progress shows 0 instead.
                if (progress.TotalBytesToTransfer == 0)
                {
                    DownloadPctComplete = 0;
                }
                else
                {
                    // Example: 512 of 2048 bytes gives 512 / 2048 × 100 = 25.
                    DownloadPctComplete = ((float)progress.BytesTransferred / progress.TotalBytesToTransfer) * 100f;
                }
            }

            // The status text is updated separately from the percentage; a progress report may
            // carry either one or both.
            if (progress.IsStatusMessageSet)
            {
                StatusMessage = progress.StatusMessage;
            }
        }

        #endregion

        #region CloseCommand

        private ICommand _closeCommand;

        /// <summary>
        /// Gets the command that closes this dialog.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // Created once on first access, the same way as DownloadCommand.
                return _closeCommand
                    ?? (_closeCommand = new DelegateCommand(OnCloseCommand, OnCloseCommandEnabled));
            }
        }

        private bool OnCloseCommandEnabled()
        {
            return !IsDownloading;
        }

        private void OnCloseCommand()
        {
            // Settings are saved and the close is requested before the file opens, so data mode
            // loads after the dialog closes.
            _applicationSettings.SaveSettings();
            DoCloseWindow();

            // If setting to Open Downloaded file is on and there is a recently downloaded file let the Data Mode open the file for viewing.
            // This is the same method the main view menu uses to open a binary file.
            if (AllowFileOpen && OpenDownloadedFile && File.Exists(DownloadedFile))
            {
                OpenFileInDataView(DownloadedFile);
            }
        }

        #endregion

        #region BrowseDataFolderCommand

        private ICommand _browseDataFolderCommand;

        /// <summary>
        /// Gets the command that opens a common dialog for
        /// specifying the data folder.
        /// </summary>
        public ICommand BrowseDataFolderCommand
        {
            get
            {
                return _browseDataFolderCommand
                    ?? (_browseDataFolderCommand = new DelegateCommand(BrowseDataFolderCommandExecute));
            }
        }

        private void BrowseDataFolderCommandExecute()
        {
            // The dialog starts at the current folder. Cancelling changes nothing, and a chosen
            // folder still passes through the DataFolder setter's existence check.
            var folderName = DataFolder;

            // Display the dialog to get the folder selection.
            var message = Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_BrowseDataMessage;
            if (_commonDialog.ShowBrowseForFolderDialog(ref folderName, message))
            {
                DataFolder = folderName;
            }
        }

        #endregion

        #region BrowseAutoExportFolderCommand

        private ICommand _browseAutoExportFolderCommand;

        /// <summary>
        /// Gets the command that opens a common dialog for
        /// specifying the auto export folder.
        /// </summary>
        public ICommand BrowseAutoExportFolderCommand
        {
            get
            {
                return _browseAutoExportFolderCommand
                    ?? (_browseAutoExportFolderCommand = new DelegateCommand(BrowseAutoExportFolderCommandExecute));
            }
        }

        private void BrowseAutoExportFolderCommandExecute()
        {
            // Works the same way as the data folder browse, but for AutoExportFolder and its
            // setter's existence check.
            var folderName = AutoExportFolder;

            // Display the dialog to get the folder selection.
            var message = Resources.AS950_Dialogs_DownloadData_DownloadDialogViewModel_BrowseAutoExport;
            if (_commonDialog.ShowBrowseForFolderDialog(ref folderName, message))
            {
                AutoExportFolder = folderName;
            }
        }

        #endregion

        #region ExportType

        private enum ExportType
        {
            /// <summary>
            /// These numbers match the values SelectedExportType stores in settings.
            /// </summary>
            Tsv = 0,
            Csv = 1
        }

        #endregion
    }
}
