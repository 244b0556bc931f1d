/*
 * Lists AS950 download folders found on a USB drive, lets the user tick them, and either converts
 * each ticked folder into a site file in a chosen destination folder or deletes ticked folders
 * from the drive. The constructor settles the destination from application settings, then follows
 * UsbManager state changes; each change picks or drops the active drive and rebuilds the listing
 * through GetDownloadsFromDrive. ProcessFolder hands the conversion to a BackgroundWorker whose
 * DoWork checks each folder's section files against the CRCs stored in its info file and saves the
 * result, while the progress and completion handlers reset the progress bar and controls. The
 * _isProcessing and _isListingOutdated flags hold back listing rebuilds until a run ends, because
 * the worker enumerates the same list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Garlavia.Melmedor.AS950.USBImport;
using Garlavia.Melmedor.Infrastructure;
using Garlavia.Melmedor.Infrastructure.Exceptions;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.Services;
using Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using iTuner;
using Infralution.Localization.Wpf;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using Modbus.Garlavia.AS950;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.SiteFile;

namespace Garlavia.Melmedor.AS950.ViewModels
{
    /// <summary>
    /// CreationPolicy.Shared makes the container hand out one instance, so the listing, destination
    /// and USB subscription persist for the life of that container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AS950ImportFromUsbViewModel : ViewModelBase
    {
        private readonly ILoggerFacade _logger;
        private readonly IApplicationSettings _applicationSettings;
        private readonly ICommonDialogService _commonDialog;
        private readonly UsbManager _usbManager;
        /// <summary>
        /// Name of the active USB disk as reported by UsbManager; null or empty means no drive, and
        /// GetDownloadsFromDrive then leaves the listing empty.
        /// </summary>
        private string _usbDriveName;
        /// <summary>
        /// Backs CommandRunning, which gates the browse, process and delete commands.
        /// </summary>
        private bool _commandRunning;
        /// <summary>
        /// Backing list for the grid; GetDownloadsFromDrive and DeleteUsbFolder change it, and the
        /// worker enumerates it during a run, hence the _isProcessing guard.
        /// </summary>
        private readonly List<SelectedFolders> _selectedFolderInformation = new List<SelectedFolders>();
        private bool _isEnableControls = true;
        private SelectedFolders _selectedFolderInformationRecord;
        /// <summary>
        /// Running sum of worker progress reports; compared with _progressBarValue to detect the
        /// end of a run.
        /// </summary>
        private double _currentProgress;
        private string _destinationFolder;
        private bool _progressbarVisibility;
        /// <summary>
        /// Total that CurrentProgress must reach: 10 for the starting report plus the per-folder
        /// step times the number of ticked folders.
        /// </summary>
        private double _progressBarValue;
        /// <summary>
        /// True from just before the worker starts until RunWorkerCompleted; while set, USB events
        /// only mark the listing outdated.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Set when a USB event arrived during a run, so the completion handler rebuilds the
        /// listing once.
        /// </summary>
        private bool _isListingOutdated;

        [ImportingConstructorAttribute]
        public AS950ImportFromUsbViewModel(ILoggerFacade logger, ICommonDialogService commonDialog,
            IApplicationSettings applicationSettings)
        {
            _logger = logger;
            _logger.Log("Creating AS950ImportFromUsbViewModel.", Category.Debug, Priority.None);
            _commonDialog = commonDialog;
            _applicationSettings = applicationSettings;
            // Runs before the USB setup, so DestinationFolder is set, or left unset, before the
            // first listing appears.
            ValidateApplicationSettings();

            _usbManager = new UsbManager();
            // Called with null before subscribing, so a drive already present at startup is listed
            // without waiting for a state change.
            DoUsbStateChanged(null);
            _usbManager.StateChanged += DoUsbStateChanged;
        }

        /// <summary>
        /// Checks the application settings for a value called AS950USBImportDestinationFileFolder.
        /// </summary>
        /// <remarks>
        /// If the value is not present, or does not point to a valid directory, the
        /// application will create or use the default folder.
        /// </remarks>
        private void ValidateApplicationSettings()
        {
            // A missing, empty or stale setting falls back to the default data folder; a setting
            // naming an existing folder is kept as is.
            var directory = _applicationSettings["AS950USBImportDestinationFileFolder"];
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                directory = DefaultSettings.GetDefaultDataFolder();
            }
            // Only the fallback path can reach here without an existing folder; a failure to
            // create it is logged and not rethrown.
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }
            // If the folder still doesn't exist, DestinationFolder stays unset and ProcessFolder
            // later rejects it with the invalid-destination message.
            if (Directory.Exists(directory))
            {
                DestinationFolder = directory;
            }
        }

        /// <summary>
        /// Receives event notifications from the USB system
        /// </summary>
        /// <param name="e">UsbStateChangedEventArgs with type of event</param>
        /// <remarks>
        /// Determines appropriate action and acts accordingly
        /// </remarks>
        private void DoUsbStateChanged(UsbStateChangedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    //this is our initial call from ctor, must check for previously installed modules
                    var disk = _usbManager.GetAvailableDisks().FirstOrDefault();
                    // Only the first disk is taken. With none, controls stay disabled, because
                    // GetDownloadsFromDrive returns early on an empty name without re-enabling
                    // them.
                    if (disk != null)
                    {
                        _usbDriveName = disk.Name;
                    }
                    else
                    {
                        IsEnableControls = false;
                    }
                }
                else
                {
                    switch (e.State)
                    {
                        case UsbStateChange.InstallComplete:
                            // A second drive inserted while one is active is ignored; the listing
                            // stays on the first drive.
                            if (string.IsNullOrEmpty(_usbDriveName))
                            {
                                _usbDriveName = e.Disk.Name;
                            }
                            break;
                        case UsbStateChange.Uninstalled:
                            if (_usbDriveName == e.Disk.Name)
                            {
                                _usbDriveName = string.Empty;
                                IsEnableControls = false; //only disable if its the  active drive
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling the event leaves no active drive, so the rebuild
                // below only empties the grid.
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                _usbDriveName = string.Empty;
                IsEnableControls = false;
            }
            // The listing is rebuilt on every event, including after an error, so the grid always
            // reflects the current drive name. During a run the worker reads the listing, so it is
            // rebuilt when the run completes.
            if (_isProcessing)
            {
                // Only marks the listing; BackgroundWorkerRunWorkerCompleted clears the flag and
                // rebuilds it.
                _isListingOutdated = true;
                return;
            }
            // Each event that isn't deferred rescans the whole drive, not just the disk that
            // changed.
            GetDownloadsFromDrive(_usbDriveName);
        }

        private void GetDownloadsFromDrive(string drive)
        {
            try
            {
                // Cleared first, so an empty drive name yields an empty grid instead of the
                // previous drive's entries.
                _selectedFolderInformation.Clear();

                if (string.IsNullOrEmpty(drive))
                {
                    // Returns before IsEnableControls is touched, so it keeps whatever the caller
                    // set; the finally block still notifies the grid.
                    return;
                }

                var root = new DirectoryInfo(drive);

                foreach (var di in root.GetDirectories())
                {
                    if (di.Parent == null)
                    {
                        break;
                    }
                    // Only top-level folders whose name is exactly AS950 are searched; the
                    // comparison is ordinal and case-sensitive.
                    if (di.Name != "AS950")
                    {
                        continue;
                    }

                    // Pass 0 searches the AS950 folder itself and pass 1 its Data subfolder; in
                    // both, the first level below is taken as the instrument serial folder and the
                    // second as the download folder.
                    for (var pass = 0; pass < 2; pass++)
                    {
                        var searchPath = pass == 0 ? di.FullName : Path.Combine(di.FullName, "Data");
                        if (!Directory.Exists(searchPath))
                        {
                            continue;
                        }
                        var searchRoot = new DirectoryInfo(searchPath);
                        foreach (var serialFolder in searchRoot.GetDirectories())
                        {
                            if (serialFolder.Parent == null)
                            {
                                break;
                            }
                            foreach (var downloadFolder in serialFolder.GetDirectories())
                            {
                                if (downloadFolder.Parent == null)
                                {
                                    break;
                                }
                                DateTime dt;
                                try
                                {
                                    // The folder name must parse as an unsigned 32-bit number of
                                    // seconds; names with letters or a sign, or above
                                    // UInt32.MaxValue, throw and the folder is skipped.
                                    dt = Y2KTime.TimeFromSeconds(Convert.ToUInt32(downloadFolder.Name));
                                }
                                catch
                                {
                                    continue;
                                }
                                // Only the info file is required to list a folder. The other
                                // section files are checked later in CheckAllInputFilesExist,
                                // where a missing file produces a per-folder "missing file" status.
                                if (!File.Exists(Path.Combine(downloadFolder.FullName, "AS950INF.bin")))
                                {
                                    continue;
                                }
                                // The serial number comes from the parent folder's name and the
                                // download time from the parsed seconds.
                                var sf = new SelectedFolders(downloadFolder.Parent.Name, downloadFolder.Name, downloadFolder.FullName, dt);
                                _selectedFolderInformation.Add(sf);
                            }
                        }
                    }
                }
                //only enable controls if we have folders
                IsEnableControls = _selectedFolderInformation.Count > 0;
            }
            catch (Exception ex)
            {
                // A scan failure is only logged; folders found before it stay listed and
                // IsEnableControls keeps its previous value.
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
            finally
            {
                // Raised in every case, including the early return, so the grid rebinds to a fresh
                // read-only wrapper.
                OnPropertyChanged("SelectedFolderInformation");
            }
        }

        #region public properties

        public bool CommandRunning
        {
            get
            {
                return _commandRunning;
            }
            private set
            {
                // Refreshes CanExecute for browse, process and delete, whose predicates all return
                // !CommandRunning.
                _commandRunning = value;
                OnPropertyChanged("CommandRunning");
                ((DelegateCommand)BrowseOutputFolderCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ProcessFolderCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)DeleteUsbFolderCommand).RaiseCanExecuteChanged();
            }
        }

        public IList<SelectedFolders> SelectedFolderInformation
        {
            get
            {
                // Each read wraps the live list in a new read-only view: callers can't add or
                // remove rows but can change each row's selection and status.
                return _selectedFolderInformation.AsReadOnly();
            }
        }

        public SelectedFolders SelectedFolderInformationRecord
        {
            get
            {
                return _selectedFolderInformationRecord;
            }
            set
            {
                _selectedFolderInformationRecord = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("FolderStatus");
            }
        }

        public bool IsEnableControls
        {
            get
            {
                return _isEnableControls;
            }
            set
            {
                // Switched independently of CommandRunning; ProcessFolder sets it false and it
                // stays false for the whole background run.
                _isEnableControls = value;
                OnPropertyChanged("IsEnableControls");
            }
        }

        public double CurrentProgress
        {
            get
            {
                return _currentProgress;
            }
            set
            {
                _currentProgress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }

        public string DestinationFolder
        {
            get
            {
                return _destinationFolder;
            }

            set
            {
                _destinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        /// <summary>
        /// Is progressbar can display
        /// </summary>
        public bool ProgressbarVisibility
        {
            get
            {
                return _progressbarVisibility;
            }
            set
            {
                _progressbarVisibility = value;
                OnPropertyChanged("ProgressbarVisibility");
            }
        }

        /// <summary>
        /// Maximum Progress bar Value
        /// </summary>
        public double ProgressBarValue
        {
            get
            {
                return _progressBarValue;
            }
            set
            {
                _progressBarValue = value;
                OnPropertyChanged("ProgressBarValue");
            }
        }

        #endregion

        #region BrowseOutputFolder Command

        private ICommand _browseOutputFolderCommand;
        public ICommand BrowseOutputFolderCommand
        {
            get
            {
                // Created on first read and cached, so CommandRunning casts and refreshes the same
                // DelegateCommand the view bound to.
                return _browseOutputFolderCommand ?? (_browseOutputFolderCommand = new DelegateCommand(BrowseOutputFolder, BrowseOutputFolderEnabled));
            }
        }

        private bool BrowseOutputFolderEnabled()
        {
            return !CommandRunning;
        }

        private void BrowseOutputFolder()
        {
            // Disables the guarded commands for the duration; the outer finally restores them even
            // when the dialog throws.
            CommandRunning = true;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    IsEnableControls = false;
                    CurrentProgress = 0;
                    ProgressbarVisibility = false;
                    var folderName = string.Empty;
                    // A cancelled dialog returns through both finally blocks, so the cursor and
                    // controls are restored and the saved setting is left unchanged.
                    if (_commonDialog.ShowBrowseForFolderDialog(ref folderName, Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_Browse) == false)
                        return;
                    DestinationFolder = folderName;
                    // Persisted so that ValidateApplicationSettings finds this folder on the next
                    // construction.
                    _applicationSettings["AS950USBImportDestinationFileFolder"] = DestinationFolder;
                    _applicationSettings.SaveSettings();
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                    // Sets controls enabled whatever their value was before the command, including
                    // when no folders are listed.
                    IsEnableControls = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                // An AppException's own message is shown; any other exception gets the generic
                // error text.
                var strMessage = ex is AppException ? ex.Message : Resources.FSDataDesktop_ViewModels_ExportToFsdataViewModel_UserMessage_GeneralError;
                _commonDialog.ShowMessageBox(Application.Current.MainWindow, strMessage, Resources.FSDataDesktop_App_AppName, MessageBoxImage.Error);
            }
            finally
            {
                CommandRunning = false;
            }
        }

        #endregion

        #region DeleteUsbFolder Command

        private ICommand _deleteUsbFolderCommand;
        public ICommand DeleteUsbFolderCommand
        {
            get
            {
                return _deleteUsbFolderCommand ?? (_deleteUsbFolderCommand = new DelegateCommand(DeleteUsbFolder, DeleteUsbFolderEnabled));
            }
        }

        private bool DeleteUsbFolderEnabled()
        {
            return !CommandRunning;
        }

        private void DeleteUsbFolder()
        {
            CommandRunning = true;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    IsEnableControls = false;
                    CurrentProgress = 0;
                    ProgressbarVisibility = false;
                    // The drive is touched only when at least one row is ticked and the user
                    // answers Yes.
                    if (_selectedFolderInformation.Where(a => a.IsSelected).Count() > 0)
                    {
                        var confirmDeletion = _commonDialog.ShowMessageBox(Application.Current.MainWindow,
                            Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_DeleteMsg,
                            Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_DeleteConfirm,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);

                        if (confirmDeletion != MessageBoxResult.Yes)
                        {
                            return;
                        }

                        // With no active drive, a confirmed deletion removes nothing and shows no
                        // message.
                        if (!string.IsNullOrEmpty(_usbDriveName))
                        {
                            // Walks backwards so RemoveAt doesn't shift rows not yet visited: with
                            // rows 0 and 2 ticked, index 2 is removed first and row 0 is still at
                            // index 0.
                            for (var index = _selectedFolderInformation.Count - 1; index >= 0; index--)
                            {
                                var item = _selectedFolderInformation[index];
                                if (!item.IsSelected)
                                {
                                    continue;
                                }
                                var dir = new DirectoryInfo(item.FolderPath);
                                // Deletes the whole download folder recursively; if this throws,
                                // earlier rows are already deleted and removed, this row and later
                                // ones remain, and the catch shows the delete error.
                                dir.Delete(true);
                                _selectedFolderInformation.RemoveAt(index);
                            }
                        }
                    }
                    else
                    {
                        _commonDialog.ShowMessageBox(Application.Current.MainWindow,
                            Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_SelectDeleteFolder,
                            Resources.FSDataDesktop_App_AppName,
                             MessageBoxImage.Error);
                    }
                }
                finally
                {
                    // Notifies even after a partial failure, so the grid matches the rows left in
                    // the list.
                    OnPropertyChanged("SelectedFolderInformation");
                    IsEnableControls = true;
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                var strMessage = ex is AppException ? ex.Message : Resources.FSDataDesktop_ViewModels_ExportToFsdataViewModel_UserMessage_DeleteError;
                _commonDialog.ShowMessageBox(Application.Current.MainWindow, strMessage, Resources.FSDataDesktop_App_AppName, MessageBoxImage.Error);
            }
            finally
            {
                CommandRunning = false;
            }
        }

        #endregion

        #region ProcessFolder Command

        private ICommand _processFolderCommand;
        public ICommand ProcessFolderCommand
        {
            get
            {
                return _processFolderCommand ?? (_processFolderCommand = new DelegateCommand(ProcessFolder, ProcessFolderEnabled));
            }
        }

        private bool ProcessFolderEnabled()
        {
            return !CommandRunning;
        }

        private void ProcessFolder()
        {
            CommandRunning = true;
            try
            {
                // Checked before any work; Directory.Exists returns false for a null or empty
                // path, so an unset destination is rejected here.
                if (!Directory.Exists(DestinationFolder))
                {
                    _commonDialog.ShowMessageBox(Application.Current.MainWindow,
                        Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_InvalidDestinationMsg,
                        Resources.FSDataDesktop_App_AppName, MessageBoxImage.Error);
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    if (_selectedFolderInformation.Where(a => a.IsSelected).Count() > 0)
                    {
                        IsEnableControls = false;
                        CurrentProgress = 0;
                        ProgressbarVisibility = true;
                        // BackgroundWorker raises ProgressChanged and RunWorkerCompleted through
                        // the synchronization context captured at RunWorkerAsync, so they run on
                        // the UI thread when started from this command.
                        var bw = new BackgroundWorker { WorkerReportsProgress = true };
                        bw.DoWork += WorkerDoWork;
                        bw.ProgressChanged += WorkerProgressChanged;
                        bw.RunWorkerCompleted += BackgroundWorkerRunWorkerCompleted;
                        // Set before the worker starts so that a USB event during the run defers
                        // its rebuild instead of clearing the list the worker enumerates.
                        _isProcessing = true;
                        // RunWorkerAsync returns at once, so the outer finally clears
                        // CommandRunning while the run continues. The cloned UI culture lets the
                        // worker load localized status strings in the user's language.
                        bw.RunWorkerAsync(CultureManager.UICulture.Clone());
                    }
                    else
                    {
                        _commonDialog.ShowMessageBox(Application.Current.MainWindow,
                            Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_SelectProcessFolder,
                            Resources.FSDataDesktop_App_AppName, MessageBoxImage.Error);
                    }
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                var strMessage = ex is AppException ? ex.Message : Resources.FSDataDesktop_ViewModels_ExportToFsdataViewModel_UserMessage_GeneralError;
                _commonDialog.ShowMessageBox(Application.Current.MainWindow, strMessage, Resources.FSDataDesktop_App_AppName, MessageBoxImage.Error);
            }
            finally
            {
                CommandRunning = false;
            }
        }

        /// <summary>
        /// Process the selected download folders on a background thread since this affects
        /// the UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            //the worker argument carries the UI culture
            if (e == null || !(e.Argument is CultureInfo))
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            else
                Thread.CurrentThread.CurrentUICulture = e.Argument as CultureInfo;
            //set the thread name if its not already set

            if (Thread.CurrentThread.Name == null)
            {
                // Thread.Name can be assigned only once and BackgroundWorker uses pool threads, so
                // the null check avoids an InvalidOperationException on a reused thread.
                Thread.CurrentThread.Name = "ProcessDownloadsWorkerThread";
            }
            var worker = sender as BackgroundWorker;

            if (worker != null)
            {
                // The first 10 units mark the start of the run and are part of ProgressBarValue.
                worker.ReportProgress(10);
            }
            //sleep to allow this thread to exit and the progress text to render. The sleep allows the UI to re-render
            Thread.Sleep(100);

            // Counted once at the start; ProcessFolder starts the worker only when at least one
            // row is ticked, so the division below has a non-zero divisor.
            var totalFolders = _selectedFolderInformation.Where(a => a.IsSelected).Count();
            // This is integer division, so ProgressBarValue is exactly the sum of all reports, not
            // always 100. For example, 7 selected folders give 90 / 7 = 12 per folder and a
            // maximum of 10 + 12 × 7 = 94; more than 90 folders give 1 each. WorkerProgressChanged
            // treats reaching that value as done.
            var progress = Math.Max(1, 90 / totalFolders);
            ProgressBarValue = (10 + progress * totalFolders);
            // Every row is visited through the read-only wrapper; unticked rows only have their
            // error flag cleared.
            foreach (var folder in SelectedFolderInformation)
            {
                folder.IsErrorStatus = false;
                if (folder.IsSelected)
                {
                    try
                    {
                        // A missing section file is reported without opening anything, and the
                        // finally still reports this folder's step.
                        if (!CheckAllInputFilesExist(folder.FolderPath))
                        {
                            folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusMissingFile;
                            folder.IsErrorStatus = true;
                            continue;
                        }
                        // A new SiteFile per folder, so sections loaded from one download never
                        // carry into the next.
                        var siteFile = new SiteFile();
                        try
                        {
                            ProcessSourceFiles(siteFile, folder.FolderPath);

                            // The name comes from the site id in the info file and the folder's
                            // download time, so two folders with the same site and time map to one
                            // output file.
                            var outputFile = GenerateOutputFileName(DestinationFolder, siteFile.InstrumentDescriptor.SiteId, folder.DownloadTime);
                            // An existing output file is never overwritten; the row is marked
                            // already-exists without the error flag.
                            if (File.Exists(outputFile))
                            {
                                folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusAlreadyExists;
                                continue;
                            }
                            siteFile.SaveFile(outputFile);
                            folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusComplete;
                        }
                        catch (Exception exp)
                        {
                            _logger.Log(exp.ToString(), Category.Exception, Priority.High);
                            folder.IsErrorStatus = true;
                            // FileFormatException comes from a CRC mismatch in ProcessSourceFiles.
                            // A FileNotFoundException from a section file that vanished after the
                            // existence check matches none of the listed types and gets the
                            // generic failed status.
                            if (exp is FileFormatException)
                            {
                                folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusCorruptSource;
                            }
                            else if (exp is UnauthorizedAccessException)
                            {
                                folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusPermissions;
                            }
                            else if (exp is DirectoryNotFoundException)
                            {
                                folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusDirNotFound;
                            }
                            else
                            {
                                folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusFailed;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached for failures outside the inner try, such as
                        // CheckAllInputFilesExist or the SiteFile constructor throwing.
                        folder.FolderStatus = Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_StatusCorruptSource;
                        _logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    }
                    finally
                    {
                        // Reported for every ticked folder, skipped or failed included, so a run
                        // that finishes its loop reports exactly ProgressBarValue in total.
                        if (worker != null)
                        {
                            worker.ReportProgress(progress);
                        }
                        // Pauses 100 ms per folder so each step renders; n ticked folders take at
                        // least n tenths of a second plus the initial pause.
                        Thread.Sleep(100);
                    }
                }
            }
        }
        /// <summary>
        /// Load, Validate and Update all 8 sections of the site file.
        /// </summary>
        /// <param name="siteFile">Target details</param>
        /// <param name="folderPath">Source file paths</param>
        /// <exception cref="FileFormatException"></exception>
        private static void ProcessSourceFiles(ISiteFile siteFile, string folderPath)
        {
            // The info file is read first; its instrument descriptor goes into the site file and
            // its stored CRCs are the reference for every section below.
            var infFile = new InfFile();
            infFile.LoadFromFile(Path.Combine(folderPath, "AS950INF.bin"));
            siteFile.CopyFrom(infFile.InstDesc);

            FileStream fs;
            // Walks every FileSectionType value in declaration order; a value with no case throws
            // ArgumentOutOfRangeException, which the worker maps to the failed status.
            foreach (FileSectionType secType in Enum.GetValues(typeof(FileSectionType)))
            {
                switch (secType)
                {
                    // InstDesc is already filled from the info file, and RtData is neither loaded
                    // nor checked.
                    case FileSectionType.InstDesc:
                        break;
                    case FileSectionType.RtData:
                        break;
                    case FileSectionType.ProgSett:
                        // FileMode.Open throws if the file is gone; the using block closes each
                        // stream before the next section, also when the CRC check throws.
                        using (fs = new FileStream(Path.Combine(folderPath, "ProgSett.bin"), FileMode.Open))
                        {
                            siteFile.LoadProgramSettings(fs);
                            if (siteFile.ProgramSettings.BodyCrc != infFile.PgmSettingsCrc)
                                throw new FileFormatException("Program Settings");
                        }
                        break;
                    case FileSectionType.GenSett:
                        using (fs = new FileStream(Path.Combine(folderPath, "GenSett.bin"), FileMode.Open))
                        {
                            siteFile.LoadGeneralSettings(fs);
                            if (siteFile.GeneralSettings.BodyCrc != infFile.GenSettingsCrc)
                                throw new FileFormatException("General Settings");
                        }
                        break;
                    case FileSectionType.MfgSett:
                        using (fs = new FileStream(Path.Combine(folderPath, "MfrSett.bin"), FileMode.Open))
                        {
                            siteFile.LoadMfgSettings(fs);
                            if (siteFile.MfgSettings.BodyCrc != infFile.MfgSettingsCrc)
                                throw new FileFormatException("Mfg Settings");
                        }
                        break;
                    case FileSectionType.DataLog:
                        using (fs = new FileStream(Path.Combine(folderPath, "DataLog.bin"), FileMode.Open))
                        {
                            siteFile.LoadDataLog(fs);
                            // The data log is the only section whose CRC is byte-swapped before
                            // comparing: a LogInfoFullCrc of 0x1234 is compared as 0x3412.
                            if (ReverseBytes(siteFile.DataLog.LogInfoFullCrc) != infFile.DataLogCrc)
                                throw new FileFormatException("Data Log");
                        }
                        break;
                    case FileSectionType.EventLog:
                        using (fs = new FileStream(Path.Combine(folderPath, "EventLog.bin"), FileMode.Open))
                        {
                            siteFile.LoadEventLog(fs);
                            if (siteFile.EventLog.BodyCrc != infFile.EventLogCrc)
                                throw new FileFormatException("Event Log");
                        }
                        break;
                    case FileSectionType.FileLog:
                        using (fs = new FileStream(Path.Combine(folderPath, "FileLog.bin"), FileMode.Open))
                        {
                            siteFile.LoadFileLog(fs);
                            if (siteFile.FileLog.BodyCrc != infFile.FileLogCrc)
                                throw new FileFormatException("File Log");
                        }
                        break;
                    case FileSectionType.AlarmLog:
                        using (fs = new FileStream(Path.Combine(folderPath, "AlarmLog.bin"), FileMode.Open))
                        {
                            siteFile.LoadAlarmLog(fs);
                            if (siteFile.AlarmLog.BodyCrc != infFile.AlarmLogCrc)
                                throw new FileFormatException("Alarm Log");
                        }
                        break;
                    case FileSectionType.SampleLog:
                        using (fs = new FileStream(Path.Combine(folderPath, "SampLog.bin"), FileMode.Open))
                        {
                            siteFile.LoadSampleLog(fs);
                            if (siteFile.SampleLog.BodyCrc != infFile.SampleLogCrc)
                                throw new FileFormatException("Sample Log");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private static ushort ReverseBytes(ushort value)
        {
            // Swaps the two bytes of a 16-bit value, so 0xABCD becomes 0xCDAB; the unsigned masks
            // keep the arithmetic in uint until the cast back.
            return (ushort)((value & 0xFFU) << 8 | (value & 0xFF00U) >> 8);
        }

        /// <summary>
        /// Checks that AS950INF.bin and every section file of the download exist
        /// </summary>
        /// <param name="folderPath">Download source path</param>
        /// <returns></returns>
        private static bool CheckAllInputFilesExist(string folderPath)
        {
            // Uses the same section-to-file mapping as ProcessSourceFiles and must stay in step
            // with it, or a folder could pass here and fail on open there.
            var sections = Enum.GetValues(typeof(FileSectionType));
            var fileToCheck = Path.Combine(folderPath, "AS950INF.bin");
            // The info file is checked again because it may have been removed since the listing
            // was built.
            if (!File.Exists(fileToCheck))
            {
                return false;
            }
            foreach (FileSectionType secType in sections)
            {
                switch (secType)
                {
                    case FileSectionType.InstDesc:
                        // Inside the switch, continue moves the foreach to the next section and
                        // skips the existence check for these two.
                        continue;
                    case FileSectionType.RtData:
                        continue;
                    case FileSectionType.ProgSett:
                        fileToCheck = Path.Combine(folderPath, "ProgSett.bin");
                        break;
                    case FileSectionType.GenSett:
                        fileToCheck = Path.Combine(folderPath, "GenSett.bin");
                        break;
                    case FileSectionType.MfgSett:
                        fileToCheck = Path.Combine(folderPath, "MfrSett.bin");
                        break;
                    case FileSectionType.DataLog:
                        fileToCheck = Path.Combine(folderPath, "DataLog.bin");
                        break;
                    case FileSectionType.EventLog:
                        fileToCheck = Path.Combine(folderPath, "EventLog.bin");
                        break;
                    case FileSectionType.FileLog:
                        fileToCheck = Path.Combine(folderPath, "FileLog.bin");
                        break;
                    case FileSectionType.AlarmLog:
                        fileToCheck = Path.Combine(folderPath, "AlarmLog.bin");
                        break;
                    case FileSectionType.SampleLog:
                        fileToCheck = Path.Combine(folderPath, "SampLog.bin");
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Returns at the first missing file, so true means every mapped file exists.
                if (!File.Exists(fileToCheck))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Worker progress notification.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // Each report adds its value: 10 at the start, then the per-folder step.
                CurrentProgress += e.ProgressPercentage;
                // The tolerance guards the double comparison; every report is an integer.
                if (Math.Abs(CurrentProgress - ProgressBarValue) <= 0.0001)
                {
                    // The completion message is shown from here; RunWorkerCompleted shows only the
                    // abort message, and only when an error escaped the worker.
                    _commonDialog.ShowMessageBox(Application.Current.MainWindow,
                        Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_ProcessComplete,
                        Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_CreateSiteFiles,
                        MessageBoxImage.Information);
                    CurrentProgress = 0;
                    ProgressbarVisibility = false;
                    IsEnableControls = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Worker upon completion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is set only when an exception escaped WorkerDoWork, for example before the
            // folder loop; per-folder errors are caught inside it and never reach here.
            if (e.Error != null)
            {
                _commonDialog.ShowMessageBox(Application.Current.MainWindow, Resources.AS950_ViewModels_AS950ImportFromUsbViewModel_Abort,
                                             Resources.FSDataDesktop_App_AppName,
                                             MessageBoxImage.Error);
            }
            // Resets the bar and controls whether or not the final progress report already did.
            CurrentProgress = 0;
            ProgressbarVisibility = false;
            IsEnableControls = true;
            _isProcessing = false;
            if (_isListingOutdated)
            {
                _isListingOutdated = false;
                // One rebuild covers all USB events deferred during the run, using whichever drive
                // is active now.
                GetDownloadsFromDrive(_usbDriveName);
            }
        }

        private static string GenerateOutputFileName(string outputDir, string siteName, DateTime time)
        {
            // The site id is passed through FileAndPathNameHelper.StringToFileName with '%' before
            // use; the result has the form AS950_<site>_<yyyyMMdd_HHmmss>.<AS9 extension> inside
            // the destination folder.
            var sn = FileAndPathNameHelper.StringToFileName(siteName, '%');
            var outputFileName = string.Format("AS950_{0}_{1:yyyyMMdd_HHmmss}.{2}", sn, time, DataFiles.DataFileType.FileExtensionAS9);
            return Path.Combine(outputDir, outputFileName);
        }

        #endregion

        #region CheckAllFilesCommand

        private ICommand _checkAllFilesCommand;
        public ICommand CheckAllFilesCommand
        {
            get
            {
                return _checkAllFilesCommand ?? (_checkAllFilesCommand = new DelegateCommand(DoCheckAllFiles, CheckAllFilesEnabled));
            }
        }

        private bool CheckAllFilesEnabled()
        {
            return !CommandRunning;
        }

        private void DoCheckAllFiles()
        {
            // Each row raises its own PropertyChanged, so ticking every row needs no list
            // notification.
            foreach (var item in SelectedFolderInformation)
            {
                item.IsSelected = true;
            }
        }
        #endregion

        #region UncheckAllFilesCommand

        private ICommand _uncheckAllFilesCommand;
        public ICommand UncheckAllFilesCommand
        {
            get
            {
                return _uncheckAllFilesCommand ?? (_uncheckAllFilesCommand = new DelegateCommand(DoUncheckAllFiles, UncheckAllFilesEnabled));
            }
        }

        private bool UncheckAllFilesEnabled()
        {
            return !CommandRunning;
        }

        private void DoUncheckAllFiles()
        {
            // Clears every tick the same way, through each row's own notification.
            foreach (var item in SelectedFolderInformation)
            {
                item.IsSelected = false;
            }
        }

        #endregion

        #region SelectedFolders class
        /// <summary>
        /// This is the data binding class for the UI Data Grid
        /// </summary>
        public class SelectedFolders : INotifyPropertyChanged
        {
            private bool _isSelected;
            private string _folderStatus;
            private bool _isErrorStatus;

            /// <summary>
            /// Every row starts unticked, without the error flag, and with the pending status text.
            /// </summary>
            public SelectedFolders(string instSrNo, string foldersName, string folderPath, DateTime downloadDate)
            {
                InstrumentSerialNumber = instSrNo;
                FoldersName = foldersName;
                FolderPath = folderPath;
                DownloadTime = downloadDate;
                _isSelected = false;
                _folderStatus = Resources.FSDataDesktop_ViewModels_ExportToFsdataViewModel_ExportStatusPending;
                _isErrorStatus = false;
            }

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Occurs when [property changed].
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Called when [property changed].
            /// </summary>
            /// <param name="propertyName">Name of the property.</param>
            protected virtual void OnPropertyChanged(string propertyName)
            {
                // Copying the handler to a local keeps a subscriber removed between the null check
                // and the call from causing a null invocation.
                var handler = PropertyChanged;
                if (handler == null)
                {
                    return;
                }
                handler(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion

            /// <summary>
            /// Identity values are fixed at construction; only the selection, status and error flag
            /// change afterwards.
            /// </summary>
            public string InstrumentSerialNumber { get; private set; }
            public string FoldersName { get; private set; }
            public string FolderPath { get; private set; }
            public DateTime DownloadTime { get; private set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // Raises on every set, even when the value is unchanged.
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            public string FolderStatus
            {
                get { return _folderStatus; }
                set
                {
                    _folderStatus = value;
                    OnPropertyChanged("FolderStatus");
                }
            }

            public bool IsErrorStatus
            {
                get { return _isErrorStatus; }
                set
                {
                    _isErrorStatus = value;
                    OnPropertyChanged("IsErrorStatus");
                }
            }
        }
        #endregion
    }
}
