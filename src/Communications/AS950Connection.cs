/*
 * Drives one AS950 instrument over a Modbus serial link and runs its operations one at a time on a
 * single long-running background thread. Public methods such as Connect, DownloadData, ClearData,
 * UpdateFirmware and RestoreFactoryDefaults wrap their work in an Action and put it on a
 * concurrent queue. The operation pump, started by the constructor's background task, dequeues and
 * runs these actions in order. Each operation reports success, or an AS950Exception, through the
 * caller's completion status instead of throwing to the caller. Bindable state (ConnectState,
 * SiteId, AvailablePorts) is posted to the dispatcher captured at construction, apart from the
 * direct resets in Connect and Disconnect. Firmware update and factory restore reboot the
 * instrument and reconnect by polling, while side tasks report elapsed seconds once a second.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using Garlavia.Melmedor.AS950.DownloadData;
using Garlavia.Melmedor.AS950.Exceptions;
using Garlavia.Melmedor.AS950.Dialogs;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.ClearData;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Comparables;
using Garlavia.Melmedor.Infrastructure.Drivers;
using Garlavia.Melmedor.Infrastructure.Properties;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;

using IODevice.IOSerial;

using Infralution.Localization.Wpf;

using Microsoft.Practices.Prism.Logging;

using Modbus;
using Modbus.Garlavia;
using Modbus.Garlavia.AS950;
using Modbus.Garlavia.AS950.Enumerations;
using Modbus.Garlavia.AS950.GeneralSettings;
using Modbus.Garlavia.AS950.InstrumentDescriptor;
using Modbus.Garlavia.AS950.ProgramSettings;
using Modbus.Garlavia.AS950.SiteFile;

#endregion

namespace Garlavia.Melmedor.AS950.Communications
{
    /// <summary>
    /// Exported to MEF both under the instrument contract name and as IAS950Connection. The Shared
    /// policy makes the container hand out one instance, and the constructor also refuses a second
    /// instance at run time by throwing.
    /// </summary>
    [Export("Garlavia AS950", typeof(IInstrument))]
    [Export(typeof(IAS950Connection))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AS950Connection : IAS950Connection, IInstrument, IDisposable, INotifyPropertyChanged
    {
        #region Private Constants

        /// <summary>
        /// Passed as the Modbus device address on every call to the instrument in this class.
        /// </summary>
        private const byte DeviceAddress = 0;

        /// <summary>
        /// Same text as the contract name in the Export attribute above.
        /// </summary>
        public const string InstrumentType = "Garlavia AS950";

        /// <summary>
        /// Upper bound, in seconds, for the elapsed-time ticker that runs while firmware update
        /// waits for the instrument to reboot.
        /// </summary>
        private const int WaitAfterRebootTimeMaximum = 300;

        #endregion

        #region Private Fields

        /// <summary>
        /// Dispatcher of the thread that ran the constructor. BeginInvoke posts work to it
        /// asynchronously, so the values it sets appear only once that dispatcher processes the
        /// queued work.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Holds the one live connection; it is checked and set only under InstanceLock in the
        /// constructor.
        /// </summary>
        private static AS950Connection _instance;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// The logger is assigned first because the constructor logs straight away. Construction
        /// returns before the serial layer exists, because ModbusSerial is created on the
        /// background task started at the end.
        /// </summary>
        [ImportingConstructor]
        public AS950Connection(ILoggerFacade logger, IAS950DialogService as950DialogService)
        {
            Logger = logger;
            Logger.Log("Creating AS950 connection", Category.Debug, Priority.None);

            // The lock makes the null check and the assignment one step, so two threads
            // constructing at the same time cannot both pass the check.
            lock (InstanceLock)
            {
                if (_instance != null)
                {
                    throw new AS950Exception(Resources.AS950_Communications_AS950Connection_Constructor_Error_OnlyOneConnectionAllowed, "Only one AS950 can be connected at a time.");
                }

                _instance = this;
            }

            AS950DialogService = as950DialogService;
            // Dispatcher.CurrentDispatcher belongs to the constructing thread, and WPF creates one
            // there if that thread has none. The object must therefore be built on the thread
            // whose bindings read ConnectState, SiteId and AvailablePorts.
            _dispatcher = Dispatcher.CurrentDispatcher;

            ConnectState = ConnectState.Disconnected;
            AvailablePorts = new ObservableCollection<CommunicationsPortComparable>();

            // The queue and the pump token must exist before the task below starts, because the
            // pump reads both as soon as initialization finishes.
            Queue = new ConcurrentQueue<Action>();
            // This source is cancelled only in Dispose; its token stops the pump and makes
            // CancelIfRequested throw inside running operations.
            OperationPumpCancellationTokenSource = new CancellationTokenSource();
            OperationPumpCancellationToken = OperationPumpCancellationTokenSource.Token;

            // The task body does not return until the pump is cancelled, so this thread becomes
            // the pump thread for the life of the object, and LongRunning asks for a dedicated
            // thread instead of a pool one. ModbusSerial stays null until InitializeModbusSerial
            // assigns it. Actions queued before then wait, since the pump starts only after
            // initialization.
            Task.Factory.StartNew(() =>
                                      {
                                          // Copies the application UI culture to the pump thread
                                          // so that resource strings used in exceptions and
                                          // progress messages come out in the user's language.
                                          Thread.CurrentThread.CurrentUICulture = CultureManager.UICulture;
                                          InitializeModbusSerial();
                                      }, TaskCreationOptions.LongRunning);

            Logger.Log("AS950Connection constructor completed", Category.Debug, Priority.None);
        }

        #endregion // Constructors

        #region Public Events

        /// <summary>
        /// Raised by OnPropertyChanged from the property setters. Most of those setters run on the
        /// dispatcher thread through BeginInvoke; the direct assignments in Connect and Disconnect
        /// raise it on the caller's thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Public Events

        #region Public Properties

        /// <summary>
        /// Assigned only in the constructor; RefreshAvailablePorts clears and refills the contents
        /// on the dispatcher thread instead of replacing the collection, so existing bindings keep
        /// working.
        /// </summary>
        public ObservableCollection<CommunicationsPortComparable> AvailablePorts { get; private set; }

        /// <summary>
        /// Written through UpdateConnectionState on the dispatcher, except for the direct
        /// Connecting assignment in Connect.
        /// </summary>
        public ConnectState ConnectState
        {
            get
            {
                return _connectState;
            }
            private set
            {
                // PropertyChanged is raised only when the value actually changes, so posting the
                // same state twice notifies once.
                if (value != _connectState)
                {
                    _connectState = value;
                    OnPropertyChanged("ConnectState");
                }
            }
        }

        private ConnectState _connectState;

        /// <summary>
        /// Setting a different port raises PropertyChanged at once, but the serial port name
        /// changes only when the pump reaches the queued action from UpdateModbusPort. An operation
        /// already running keeps the old port.
        /// </summary>
        public CommunicationsPortComparable SelectedPort
        {
            get
            {
                return _selectedPort;
            }
            set
            {
                if (value == _selectedPort)
                {
                    return;
                }

                _selectedPort = value;
                OnPropertyChanged("SelectedPort");
                // A null port is turned into an empty port name by UpdateModbusPort, and
                // ConnectNow then fails its port-list check.
                UpdateModbusPort(value);
            }
        }

        private CommunicationsPortComparable _selectedPort;

        /// <summary>
        /// Set to empty when a connect or disconnect starts, to the instrument's site id after a
        /// successful connect or settings restore, and to null when the state becomes Disconnected.
        /// </summary>
        public string SiteId
        {
            get
            {
                return _siteId;
            }
            set
            {
                if (value == _siteId)
                {
                    return;
                }
                _siteId = value;
                OnPropertyChanged("SiteId");
            }
        }

        private string _siteId;

        /// <summary>
        /// Locked because it is written on the pump thread (ConnectNow, UpdateFirmware) and read
        /// once a second by the firmware-update ticker on a pool thread.
        /// </summary>
        private bool IsDetectingHardwareInProgress
        {
            get
            {
                lock (DetectingHardwareLock)
                {
                    return _isDetectingHardware;
                }
            }
            set
            {
                lock (DetectingHardwareLock)
                {
                    _isDetectingHardware = value;
                }
            }
        }

        private bool _isDetectingHardware;

        /// <summary>
        /// Static, so every instance shares it; the constructor allows only one live instance
        /// anyway.
        /// </summary>
        private static readonly object DetectingHardwareLock = new object();

        #endregion // Public Properties

        #region Interface Methods

        /// <summary>
        /// Only queues the work; the caller returns before any connect attempt runs, and the
        /// outcome shows up later as a ConnectState change.
        /// </summary>
        public void Connect()
        {
            // Set directly on the calling thread, unless the port is already connected (ConnectNow
            // then changes nothing); later changes go through the dispatcher. A failed connect is
            // handled by the catch blocks below, which report nothing to the caller; only the
            // state and the log show it.
            if (ModbusSerial == null || !ModbusSerial.Connected)
            {
                ConnectState = ConnectState.Connecting;
                SiteId = string.Empty;
            }
            // Both catch blocks call DisconnectNow, which closes the port if it was opened and
            // publishes the resulting state. The action therefore never lets an exception reach
            // the pump, which would stop it.
            Action connectAction = () =>
            {
                try
                {
                    Logger.Log("AS950 connecting", Category.Info, Priority.None);
                    ConnectNow();
                }
                catch (AS950Exception ex)
                {
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    Logger.Log("AS950 connection failed to establish a connection", Category.Info, Priority.None);
                    DisconnectNow();

                }
                catch (Exception ex)
                {
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_Connect_Error_GeneralConnectFailure, "An exception caused the connect to fail and is given in the inner exception.", ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    Logger.Log("AS950 downloading data failed", Category.Info, Priority.None);
                    DisconnectNow();
                }
            };

            // Calls are not merged: two Connect calls queue two attempts, and the second returns
            // at once inside ConnectNow if the first one connected.
            Queue.Enqueue(connectAction);
            Logger.Log("AS950 connect operation added to the queue", Category.Info, Priority.Low);

        }

        /// <summary>
        /// SiteId is cleared at once on the caller's thread; the port is closed later on the pump
        /// thread, after every operation queued before it has run.
        /// </summary>
        public void Disconnect()
        {
            SiteId = string.Empty;
            // Every exception is caught and only logged, so a failed disconnect leaves the pump
            // running and reports nothing to the caller.
            Action action = () =>
                                {
                                    try
                                    {
                                        Logger.Log("AS950 disconnecting", Category.Info, Priority.None);
                                        DisconnectNow();
                                        Logger.Log("AS950 disconnect succeeded", Category.Info, Priority.None);

                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                                    }
                                };

            Queue.Enqueue(action);
            Logger.Log("AS950 disconnect operation added to the queue", Category.Info, Priority.Low);

        }

        /// <summary>
        /// Queues a clear of one kind of stored data. The instrument runs a program sequence that
        /// is polled until it leaves its in-progress code, and completionStatus receives a payload
        /// carrying the clear type and either no exception or the failure.
        /// </summary>
        public void ClearData(ClearDataType clearDataType, ICompletionStatus<ClearDataPayload> completionStatus)
        {
            Action action = () =>
            {
                try
                {
                    Logger.Log(string.Format("AS950 clear data starting: '{0}'", clearDataType), Category.Info, Priority.None);

                    // The clear runs only when SerialOpen returns true; otherwise a no-connection
                    // AS950Exception is reported through the first catch below.
                    if (!ModbusSerial.SerialOpen())
                    {
                        Logger.Log("Serial port open failed.", Category.Info, Priority.None);
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ClearData_Error_NoConnection, "The instrument was not connected when starting to clear data. The connection may have been lost. Please reconnect and try again.");
                    }

                    ushort programSequenceCode;
                    ushort programSequenceStartParameter;
                    ushort programSequenceRequestStatusParameter;
                    ushort programSequenceInProgressResultCode;
                    ushort programSequenceSuccessResultCode;
                    // All five cases share the start parameter 44835, status parameter 0,
                    // in-progress code 2 and success code 1; only the sequence code differs. For
                    // SampleData, 32782 is started with 44835 and then polled with 0 while the
                    // result is 2.
                    switch (clearDataType)
                    {
                        case ClearDataType.MeasurementData:
                            programSequenceCode = 32775;
                            programSequenceStartParameter = 44835;
                            programSequenceRequestStatusParameter = 0;
                            programSequenceInProgressResultCode = 2;
                            programSequenceSuccessResultCode = 1;
                            break;
                        case ClearDataType.AlarmData:
                            programSequenceCode = 32792;
                            programSequenceStartParameter = 44835;
                            programSequenceRequestStatusParameter = 0;
                            programSequenceInProgressResultCode = 2;
                            programSequenceSuccessResultCode = 1;
                            break;
                        case ClearDataType.EventData:
                            programSequenceCode = 32780;
                            programSequenceStartParameter = 44835;
                            programSequenceRequestStatusParameter = 0;
                            programSequenceInProgressResultCode = 2;
                            programSequenceSuccessResultCode = 1;
                            break;
                        case ClearDataType.SampleData:
                            programSequenceCode = 32782;
                            programSequenceStartParameter = 44835;
                            programSequenceRequestStatusParameter = 0;
                            programSequenceInProgressResultCode = 2;
                            programSequenceSuccessResultCode = 1;
                            break;
                        case ClearDataType.SensorDiagnosticData:
                            programSequenceCode = 32783;
                            programSequenceStartParameter = 44835;
                            programSequenceRequestStatusParameter = 0;
                            programSequenceInProgressResultCode = 2;
                            programSequenceSuccessResultCode = 1;
                            break;
                        // An unlisted clear type throws ArgumentOutOfRangeException, which the
                        // general catch below wraps and reports as a general clear-data failure.
                        default:
                            throw new ArgumentOutOfRangeException("clearDataType", string.Format("Clear data type invalid: {0}", clearDataType));
                    }

                    ushort programSequenceResultCode;
                    // Passing true makes RunProgramSequence wait up to 5000 per call and poll once
                    // a second until the result code differs from the in-progress code.
                    ModbusErrors.ModbusErrorCodes programSequenceModbusError = RunProgramSequence(programSequenceCode, programSequenceStartParameter, programSequenceRequestStatusParameter, programSequenceInProgressResultCode, true, out programSequenceResultCode);

                    // A Modbus error from either the start call or a status poll ends the clear
                    // here with a communication error.
                    if (programSequenceModbusError != ModbusErrors.ModbusErrorCodes.NoErr)
                    {
                        Logger.Log(string.Format("Program sequence returned modbus error: {0}", clearDataType), Category.Info, Priority.None);
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ClearData_Error_CommunicationError, string.Format("RunProgramSequence returned modbus error: {0}", programSequenceModbusError));
                    }

                    // Any final code other than the success code fails the clear. For example, a
                    // final result of 3 produces ClearDataFailed with "RunProgramSequence returned
                    // error: 3".
                    if (programSequenceResultCode != programSequenceSuccessResultCode)
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ClearData_Error_ClearDataFailed, string.Format("RunProgramSequence returned error: {0}", programSequenceResultCode));
                    }

                    // A payload whose Exception is unset tells the caller the clear succeeded.
                    var payload = new ClearDataPayload { ClearDataType = clearDataType };
                    completionStatus.Report(payload);
                    Logger.Log(string.Format("AS950 clear data succeeded: {0}", clearDataType), Category.Info, Priority.None); ;
                }
                catch (AS950Exception ex)
                {
                    // AS950Exceptions already carry a user-facing resource message, so they are
                    // reported unchanged.
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    var payload = new ClearDataPayload { Exception = ex, ClearDataType = clearDataType };
                    completionStatus.Report(payload);
                    Logger.Log(string.Format("AS950 clear data failed: {0}", clearDataType), Category.Info, Priority.None);
                }
                catch (Exception ex)
                {
                    // Any other exception, including ArgumentOutOfRangeException and
                    // OperationCanceledException, is wrapped with the general failure message and
                    // kept as the inner exception.
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_ClearData_Error_GeneralFailure,
                                                                  string.Format("An exception caused the clear data ({0}) operation to fail.", clearDataType),
                                                                  ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    var payload = new ClearDataPayload { Exception = exception, ClearDataType = clearDataType };
                    completionStatus.Report(payload);
                    Logger.Log(string.Format("AS950 clear data failed: ({0})", clearDataType), Category.Info, Priority.None);
                }
            };

            Queue.Enqueue(action);
            Logger.Log(string.Format("AS950 clear data ({0}) added to queue.", clearDataType), Category.Info, Priority.Low);
        }

        /// <summary>
        /// Queues a full download. On the pump thread it checks the port, reads the instrument
        /// clock, then downloads and assembles the site file, and reports both in one payload or
        /// reports the failure.
        /// </summary>
        public void DownloadData(DownloadType downloadType, ICompletionStatus<DownloadDataPayload> completionStatus, IProgress<FileTransferProgress> progressStatus)
        {
            Action action = () =>
                                   {
                                       try
                                       {
                                            Logger.Log("AS950 downloading data", Category.Info, Priority.None);

                                           if (!ModbusSerial.SerialOpen())
                                           {
                                               throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_NoConnectionDuringDownload, "The instrument was not connected when starting to download data. The connection may have been lost. Please reconnect and try again.");
                                           }

                                           // The clock is read before any file, so a failed time
                                           // read aborts the download before the transfer mode is
                                           // set.
                                           DateTime instrumentTime = ReadTime();
                                           ISiteFile siteFile = DownloadDataFromInstrument(downloadType, progressStatus);
                                           
                                           // On success the payload always has both the site file
                                           // and the instrument time; on failure it has only the
                                           // exception.
                                           var payload = new DownloadDataPayload { SiteFileContents = siteFile, InstrumentTime = instrumentTime };
                                           completionStatus.Report(payload);
                                           Logger.Log("AS950 downloading data succeeded", Category.Info, Priority.None);
                                       }
                                       catch (AS950Exception ex)
                                       {
                                           Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                                           var payload = new DownloadDataPayload { Exception = ex };
                                           completionStatus.Report(payload);
                                           Logger.Log("AS950 downloading data failed", Category.Info, Priority.None);
                                       }
                                       catch (Exception ex)
                                       {
                                           AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, "An exception caused the download to fail and is given in the inner exception.", ex);
                                           Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                                           var payload = new DownloadDataPayload { Exception = exception };
                                           completionStatus.Report(payload);
                                           Logger.Log("AS950 downloading data failed", Category.Info, Priority.None);
                                       }
                                   };

            Queue.Enqueue(action);
            Logger.Log("AS950 download data operation added to the queue", Category.Info, Priority.Low);
        }

        /// <summary>
        /// The transfer sequence must succeed with result 1 before any file is read. Start
        /// parameter 0 is used for DownloadType.DownloadAll and 1 for every other type. Before each file
        /// the pump token is checked and a status message is reported. OperationCanceledException
        /// from CancelIfRequested reaches the caller's catch (Exception) and is reported as a
        /// general download failure.
        /// </summary>
        private ISiteFile DownloadDataFromInstrument(DownloadType downloadType, IProgress<FileTransferProgress> progressStatus)
        {
            // Local alias used for the transfer-mode sequence and for the progress event
            // subscription below.
            ModbusGarlaviaAS950Master modbusMaster = ModbusSerial.AS950Modbus;
            
            // This sequence goes straight to the Modbus master rather than through the private
            // RunProgramSequence wrapper, so it is a single call with no polling and the serial
            // ReadTimeout is left unchanged.
            const ushort programSequenceCode = 32779;
            const ulong programSequenceTimeout = 5000;
            ushort programSequenceStartParameter;
            switch (downloadType)
            {
                case DownloadType.DownloadAll:
                {
                    programSequenceStartParameter = 0;
                    break;
                }
                default:
                {
                    programSequenceStartParameter = 1;
                    break;
                }
            }
            
            ushort programSequenceResultCode;
            // The master sends the sequence code with the start parameter and returns the
            // instrument's result code through the out argument.
            ModbusErrors.ModbusErrorCodes status = modbusMaster.RunProgramSequence(DeviceAddress, programSequenceCode, programSequenceStartParameter, programSequenceTimeout, out programSequenceResultCode);
            
            if (status != ModbusErrors.ModbusErrorCodes.NoErr)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not set file transfer mode. Modbus error: '{0}'", status));
            }
            if (programSequenceResultCode != 1)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not set file transfer mode: Program sequence result: '{0}'", programSequenceResultCode));
            }

            // Byte counts from each file read are forwarded to progressStatus as BytesTransferred
            // and TotalBytesToTransfer, until the download ends.
            XferProgressEventHandler progressHandler = (object sender, FileTransferState state, ulong bytes, ulong maxBytes) =>
            {
                var progress = new FileTransferProgress { BytesTransferred = bytes, TotalBytesToTransfer = maxBytes };
                progressStatus.Report(progress);
            };
            // The handler is attached only for this download; the finally block detaches it even
            // when a read fails or cancellation throws, so later transfers do not report into a
            // finished progress object.
            modbusMaster.OnXferProgressEvent += progressHandler;
            try
            {
                // Each file is preceded by a cancellation check and a status message, so after
                // Dispose the download stops at the next file boundary rather than in the middle
                // of a file.
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_InstrumentDescriptor });
                Stream instrumentDescriptor = DownloadInstrumentDescriptorFromInstrument();

                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_ProgramSettings });
                Stream programSettings = DownloadFileBytes(FileType.ProgramSettings);
            
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_GeneralSettings });
                Stream generalSettings = DownloadFileBytes(FileType.GeneralSettings);
            
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_ManufacturerSettings });
                Stream manufacturerSettings = DownloadFileBytes(FileType.ManufacturerSettings);
            
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_DataLog });
                Stream dataLog = DownloadFileBytes(FileType.DataLog);
            
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_EventLog });
                Stream eventLog = DownloadFileBytes(FileType.EventLog);
            
                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_FileLog });
                Stream fileLog = DownloadFileBytes(FileType.FileLog);

                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_AlarmLog });
                Stream alarmLog = DownloadFileBytes(FileType.AlarmLog);

                CancelIfRequested();
                progressStatus.Report(new FileTransferProgress { StatusMessage = Resources.AS950_Communications_AS950Connection_DownloadData_DownloadInProgress_SampleLog });
                Stream sampleLog = DownloadFileBytes(FileType.SampleLog);

                // Keys map each stream to the SiteFile loader chosen in CreateSiteFileInstance;
                // the manufacturer settings stream is filed under MfgSettings.
                var downloadedStreams = new Dictionary<DownloadTaskType, Stream>();
                downloadedStreams.Add(DownloadTaskType.InstrumentDescriptor, instrumentDescriptor);
                downloadedStreams.Add(DownloadTaskType.ProgramSettings, programSettings);
                downloadedStreams.Add(DownloadTaskType.GeneralSettings, generalSettings);
                downloadedStreams.Add(DownloadTaskType.MfgSettings, manufacturerSettings);
                downloadedStreams.Add(DownloadTaskType.DataLog, dataLog);
                downloadedStreams.Add(DownloadTaskType.EventLog, eventLog);
                downloadedStreams.Add(DownloadTaskType.FileLog, fileLog);
                downloadedStreams.Add(DownloadTaskType.AlarmLog, alarmLog);
                downloadedStreams.Add(DownloadTaskType.SampleLog, sampleLog);

                // A cancellation requested after the last file still discards every downloaded
                // stream and no site file is returned.
                CancelIfRequested();
                return CreateSiteFileInstance(downloadedStreams);
            }
            finally
            {
                modbusMaster.OnXferProgressEvent -= progressHandler;
            }
        }

        /// <summary>
        /// Downloads the file contents from the instrument.
        /// </summary>
        /// <exception cref="AS950Exception">An error occured reading the file contents from an AS950.</exception>
        private Stream DownloadFileBytes(FileType fileType)
        {
            // The stream is passed by ref, so ReadFile may hand back a different stream; the
            // variable is returned after the call for that reason. Its position is not reset here,
            // so callers seek to 0 before parsing it.
            Stream stream = new MemoryStream();
            ModbusErrors.ModbusErrorCodes status = ModbusSerial.AS950Modbus.ReadFile(DeviceAddress, (ushort)fileType, hashRequired: false, stream: ref stream);
            if (status != ModbusErrors.ModbusErrorCodes.NoErr)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not read a file. Modbus error: '{0}'", status));
            }

            // Returned without rewinding; UpdateFirmware, ReadProgramTemplate and
            // CreateSiteFileInstance each move to the start before reading.
            return stream;
        }

        /// <summary>
        /// Reads the descriptor as an object and serializes it into a MemoryStream, so it can be
        /// stored and parsed like the downloaded files. Writing leaves the stream positioned at its
        /// end.
        /// </summary>
        private Stream DownloadInstrumentDescriptorFromInstrument()
        {
            IInstrumentDescriptor instrumentDescriptor;
            ModbusErrors.ModbusErrorCodes status = ModbusSerial.AS950Modbus.ReadInstrumentDescriptor(DeviceAddress, out instrumentDescriptor);
            if (status != ModbusErrors.ModbusErrorCodes.NoErr)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not read instrument descriptor. Modbus error: '{0}'", status));
            }
            var stream = new MemoryStream();
            instrumentDescriptor.SaveToStream(stream);
            return stream;
        }

        /// <summary>
        /// Queues a descriptor read; the descriptor is fetched, serialized to a stream and loaded
        /// again into a new InstrumentDescriptor, which is reported in the payload.
        /// </summary>
        public void ReadInstrumentDescriptor(ICompletionStatus<ReadInstrumentDescriptorPayload> completionStatus)
        {
            Action action = () =>
            {
                try
                {
                    Logger.Log("AS950 reading the instrument descriptor", Category.Info, Priority.None);

                    if (!ModbusSerial.SerialOpen())
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ReadInstrumentDescriptor_Error_NoConnectionDuringReadInstrumentDescriptor, "The instrument was not connected when starting to read the instrument descriptor. The connection may have been lost. Please reconnect and try again.");
                    }

                    Stream instrumentDescriptorStream = DownloadInstrumentDescriptorFromInstrument();
                    // Rewinds because SaveToStream left the MemoryStream positioned after the data
                    // it wrote.
                    instrumentDescriptorStream.Position = 0;
                    var instrumentDescriptor = new InstrumentDescriptor();
                    instrumentDescriptor.LoadFromStream(instrumentDescriptorStream);

                    var payload = new ReadInstrumentDescriptorPayload { InstrumentDescriptor = instrumentDescriptor };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading instrument descriptor succeeded", Category.Info, Priority.None);
                }
                catch (AS950Exception ex)
                {
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    var payload = new ReadInstrumentDescriptorPayload { Exception = ex };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading instrument descriptor failed", Category.Info, Priority.None);
                }
                catch (Exception ex)
                {
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_ReadInstrumentDescriptor_Error_GeneralReadInstrumentDescriptorFailure, "An exception caused the reading instrument descriptor operation to fail and is given in the inner exception.", ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    var payload = new ReadInstrumentDescriptorPayload { Exception = exception };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading instrument descriptor failed", Category.Info, Priority.None);
                }
            };

            Queue.Enqueue(action);
            Logger.Log("AS950 read instrument descriptor operation added to the queue", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Queues a read of the ProgramSettings file from the instrument, parses it into a
        /// ProgramSettings object and reports it in the payload.
        /// </summary>
        public void ReadProgramTemplate(ICompletionStatus<ReadProgramTemplatePayload> completionStatus)
        {
            Action action = () =>
            {
                try
                {
                    Logger.Log("AS950 reading the program template", Category.Info, Priority.None);

                    if (!ModbusSerial.SerialOpen())
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ReadProgramSettings_Error_NoConnectionDuringReadProgramSettings, "The instrument was not connected when starting to read the program template. The connection may have been lost. Please reconnect and try again.");
                    }

                    Stream programSettingsStream = ReadProgramTemplateFromInstrument();
                    // The downloaded stream still sits after its data, so it is rewound before
                    // LoadFromStream.
                    programSettingsStream.Position = 0;
                    var instProgramSettings = new ProgramSettings();
                    instProgramSettings.LoadFromStream(programSettingsStream);

                    var payload = new ReadProgramTemplatePayload { InstProgramSettings = instProgramSettings };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading program template succeeded", Category.Info, Priority.None);
                }
                catch (AS950Exception ex)
                {
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    var payload = new ReadProgramTemplatePayload { Exception = ex };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading program template failed", Category.Info, Priority.None);
                }
                catch (Exception ex)
                {
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_ReadProgramSettings_Error_GeneralReadProgramSettingsFailure, "An exception caused the reading program template operation to fail and is given in the inner exception.", ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    var payload = new ReadProgramTemplatePayload { Exception = exception };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 reading program template failed", Category.Info, Priority.None);
                }
            };

            Queue.Enqueue(action);
            Logger.Log("AS950 read program template operation added to the queue", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Queues a factory restore followed by a reboot and reconnect. Two one-second tickers
        /// report elapsed seconds for the restore phase and then the reboot phase, and the payload
        /// carries no exception on success.
        /// </summary>
        public void RestoreFactoryDefaults(ICompletionStatus<AS950ConnectionPayloadBase> completionStatus, IProgress<RestoreFactoryDefaultsProgress> progressStatus)
        {
            Action action = () =>
            {
                // Both token sources are created outside the try so the finally block can cancel
                // them whatever path ends the restore.
                var restoreFactoryDefaultsCancellationTokenSource = new CancellationTokenSource();
                var rebootCancellationTokenSource = new CancellationTokenSource();
                try
                {
                    Logger.Log("AS950 restoring factory defaults", Category.Info, Priority.None);

                    if (!ModbusSerial.SerialOpen())
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_RestoreFactoryDefaults_Error_NoConnection, "The instrument was not connected when starting to restore factory defaults. The connection may have been lost. Please reconnect and try again.");
                    }

                    // Reports RestoringFactoryDefaults and the elapsed seconds once a second from
                    // a pool thread. It runs until restoreFactoryDefaultsCancellationTokenSource is
                    // cancelled, so progressStatus.Report is called from a thread other than the pump.
                    CancellationToken restoreFactoryDefaultsCancellationToken = restoreFactoryDefaultsCancellationTokenSource.Token;
                    // The ticker creates its progress value before checking the token, so a
                    // cancellation arriving during the one-second sleep is noticed on the next
                    // pass and no further report is made.
                    Task.Factory.StartNew(() =>
                                            {
                                                var start = DateTime.Now;
                                                do
                                                {
                                                    var progress = new RestoreFactoryDefaultsProgress { ConnectionTaskType = ConnectionTaskType.RestoringFactoryDefaults, ElapsedSeconds = (int)(DateTime.Now - start).TotalSeconds };
                                                    if (restoreFactoryDefaultsCancellationToken.IsCancellationRequested)
                                                    {
                                                        break;
                                                    }
                                                    progressStatus.Report(progress);
                                                    Thread.Sleep(1000);
                                                } while (true);
                                            });

                    Logger.Log("Program sequence for restoring factory defaults started", Category.Info, Priority.None);

                    ushort programSequenceResultCode;
                    // Code 32773 starts with 44835, is polled with 0 while the result is 2, and
                    // each call waits up to 5000 because checkResult is true. Only the Modbus
                    // error is looked at below.
                    ModbusErrors.ModbusErrorCodes programSequenceModbusError = RunProgramSequence(32773, 44835, 0, 2, true, out programSequenceResultCode);
                    if (programSequenceModbusError != ModbusErrors.ModbusErrorCodes.NoErr)
                    {
                        Logger.Log(string.Format("Program sequence for restoring factory defaults returned modbus error: {0}", programSequenceModbusError), Category.Info, Priority.None);
                        restoreFactoryDefaultsCancellationTokenSource.Cancel();
                        // A plain Exception here is wrapped by the general catch into the
                        // restore-defaults general failure message.
                        throw new Exception(string.Format("RunProgramSequence for restoring factory defaults returned modbus error: {0}", programSequenceModbusError));
                    }

                    Logger.Log("Program sequence for restoring factory defaults was executed successfully.", Category.Debug, Priority.None);
                    // The restore ticker is stopped before the reboot ticker starts, so the phases
                    // report in order.
                    restoreFactoryDefaultsCancellationTokenSource.Cancel();

                    CancellationToken rebootCancellationToken = rebootCancellationTokenSource.Token;
                    Task.Factory.StartNew(() =>
                    {
                        var start = DateTime.Now;
                        do
                        {
                            var progress = new RestoreFactoryDefaultsProgress { ConnectionTaskType = ConnectionTaskType.RebootingLogger, ElapsedSeconds = (int)(DateTime.Now - start).TotalSeconds };
                            if (rebootCancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                            progressStatus.Report(progress);
                            Thread.Sleep(1000);
                        } while (true);
                    });

                    Logger.Log("Program sequence for rebooting started", Category.Info, Priority.None);
                    // Passing false sends code 32784 with 50132 once, with a 1000 timeout and no
                    // polling, and the result code is not examined.
                    programSequenceModbusError = RunProgramSequence(32784, 50132, 0, 0, false, out programSequenceResultCode);
                    if (programSequenceModbusError != ModbusErrors.ModbusErrorCodes.NoErr)
                    {
                        Logger.Log(string.Format("Program sequence for restoring factory defaults (reboot) returned modbus error: {0}", programSequenceModbusError), Category.Info, Priority.None);
                        rebootCancellationTokenSource.Cancel();
                        throw new Exception(string.Format("RunProgramSequence for restoring factory defaults (reboot) returned modbus error: {0}", programSequenceModbusError));
                    }

                    Logger.Log("Program sequence for rebooting was executed successfully.", Category.Debug, Priority.None);

                    // Closes the port so that ConnectNow inside WaitForRebootToComplete opens it
                    // again once the instrument comes back.
                    DisconnectNow();
                    Logger.Log("Attempting to reconnect after reboot.", Category.Debug, Priority.None);
                    // Waits 5000 ms before the first reconnect attempt, then keeps trying for up
                    // to 180 s; if no attempt succeeds, an AS950Exception with the
                    // reconnect-failed message reaches the first catch.
                    WaitForRebootToComplete(5000);
                    Logger.Log("Reconnect after reboot successful.", Category.Debug, Priority.None);
                    rebootCancellationTokenSource.Cancel();

                    var payload = new AS950ConnectionPayloadBase();
                    completionStatus.Report(payload);
                    Logger.Log("AS950 restore factory defaults succeeded", Category.Info, Priority.None);
                }
                catch (AS950Exception ex)
                {
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    var payload = new AS950ConnectionPayloadBase { Exception = ex };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 restore factory defaults failed", Category.Info, Priority.None);
                }
                catch (Exception ex)
                {
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_RestoreFactoryDefaults_Error_GeneralFailure, "An exception caused the restore factory defaults to fail and is given in the inner exception.", ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    var payload = new AS950ConnectionPayloadBase { Exception = exception };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 restore factory defaults failed", Category.Info, Priority.None);
                }
                finally
                {
                    // Both progress tickers stop however the restore ends.
                    restoreFactoryDefaultsCancellationTokenSource.Cancel();
                    rebootCancellationTokenSource.Cancel();
                }
            };

            Queue.Enqueue(action);
            Logger.Log("AS950 restore factory defaults operation added to the queue", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Queues a firmware update: optionally saves settings, uploads the firmware, waits for
        /// reboot and reconnects, checks the new version against the file, then optionally writes
        /// the saved settings back.
        /// </summary>
        public void UpdateFirmware(FirmwareFile firmwareFile, bool areSamplerSettingsToBeRestored, ICompletionStatus<AS950ConnectionPayloadBase> completionStatus, IProgress<UpdateFirmwareProgress> progressStatus)
        {
            Action action = () =>
            {
                try
                {
                    Logger.Log("AS950 updating firmware", Category.Info, Priority.None);

                    // Reset so the reboot ticker starts by reporting false; ConnectNow sets it
                    // again during reconnection.
                    IsDetectingHardwareInProgress = false;
                    // Check that the Modbus Port is open
                    if (!ModbusSerial.SerialOpen())
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_UpdateFirmware_Error_NoConnection, "The instrument was not connected when starting to update firmware. The connection may have been lost. Please reconnect and try again.");
                    }

                    // Save user settings from the instrument.
                    UpdateFirmwareProgress progress;
                    Stream programSettingsStream = null;
                    Stream generalSettingsStream = null;
                    ProgramSettings programSettings = null;
                    GeneralSettings generalSettings = null;

                    // Settings are read only when they are to be restored and are kept in memory
                    // across the reboot; a failure here aborts before any firmware is sent.
                    if (areSamplerSettingsToBeRestored)
                    {
                        // Download settings.
                        Logger.Log("AS950 settings being downloaded", Category.Info, Priority.None);
                        progress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.ReadingLoggerProgramSettings };
                        progressStatus.Report(progress);

                        programSettingsStream = DownloadFileBytes(FileType.ProgramSettings);
                        programSettingsStream.Position = 0;
                        programSettings = new ProgramSettings();
                        programSettings.LoadFromStream(programSettingsStream);

                        generalSettingsStream = DownloadFileBytes(FileType.GeneralSettings);
                        generalSettingsStream.Position = 0;
                        generalSettings = new GeneralSettings();
                        generalSettings.LoadFromStream(generalSettingsStream);

                        Logger.Log("AS950 settings being downloaded succeeded", Category.Info, Priority.None);
                    }

                    // Upload the firmware file.
                    Action<object, FileTransferState, ulong, ulong> progressAction = (sender, transferState, bytesWritten, totalBytes) =>
                        {
                            var transferredProgressValue = totalBytes > 0
                                               ? bytesWritten * 100f / totalBytes
                                               : 0f;
                            var embeddedProgress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.WritingFirmwareToLogger, PercentComplete = transferredProgressValue };
                            progressStatus.Report(embeddedProgress);
                        };

                    Logger.Log("AS950 firmware being uploaded", Category.Info, Priority.None);
                    // This overload writes the firmware straight from the file named by the
                    // FirmwareFile, with progress reported through progressAction.
                    UploadFileBytesToInstrument(FileType.Firmware, firmwareFile.FileName, progressAction);
                    Logger.Log("AS950 firmware being uploaded succeeded", Category.Info, Priority.None);

                    // Give the firmware time to install before trying to reconnect

                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    CancellationToken elapsedTimeCancellationToken = cancellationTokenSource.Token;
                    // Reports RebootingLogger with the elapsed seconds and the current detection
                    // flag once a second. It stops when cancelled after reconnection or when
                    // elapsedSeconds, computed at the start of a pass, reaches
                    // WaitAfterRebootTimeMaximum.
                    Task.Factory.StartNew(() =>
                    {
                        var start = DateTime.Now;
                        int elapsedSeconds;
                        do
                        {
                            elapsedSeconds = (int)(DateTime.Now - start).TotalSeconds;
                            var embeddedProgress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.RebootingLogger, ElapsedSeconds = (int)(DateTime.Now - start).TotalSeconds, IsDetectingHardware = IsDetectingHardwareInProgress };
                            if (elapsedTimeCancellationToken.IsCancellationRequested)
                            {
                                break;
                            }
                            progressStatus.Report(embeddedProgress);
                            Thread.Sleep(1000);
                        } while (elapsedSeconds < WaitAfterRebootTimeMaximum);
                    });

                    // Sleeps 120 s and then tries to reconnect for up to 180 s. On failure the
                    // AS950Exception skips the cancellation below, and the ticker runs on until
                    // its 300 s limit.
                    WaitForRebootToComplete(120 * 1000);
                    cancellationTokenSource.Cancel();
                    Logger.Log("AS950 firmware being validated", Category.Info, Priority.None);
                    progress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.ValidatingLoggerFirmware };
                    progressStatus.Report(progress);

                    // Read the new firmware version and compare it with the version of the file.
                    Stream instrumentDescriptorStream = DownloadInstrumentDescriptorFromInstrument();
                    instrumentDescriptorStream.Position = 0;
                    var instrumentDescriptor = new InstrumentDescriptor();
                    instrumentDescriptor.LoadFromStream(instrumentDescriptorStream);

                    // Versions must agree within 0.009. For example, file 2.15 and instrument 2.15
                    // pass, while file 2.15 and instrument 2.14 differ by 0.01 and throw
                    // FirmwareUpdateFailed with both versions to two decimals.
                    if (Math.Abs(instrumentDescriptor.ApplicationFirmwareVersion - firmwareFile.Version) > 0.009f)
                    {
                        throw new AS950Exception(Resources.AS950_Dialogs_FirmwareUpdate_FirmwareUpdateDialog_Exception_FirmwareUpdateFailed, string.Format("Target version: {0:F2}, Logger version: {1:F2}", firmwareFile.Version, instrumentDescriptor.ApplicationFirmwareVersion));
                    }

                    // The new firmware version is reported to the caller before any settings are
                    // written back.
                    progress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.InstrumentDescriptorRead, FirmwareVersion = instrumentDescriptor.ApplicationFirmwareVersion };
                    progressStatus.Report(progress);
                    Logger.Log("AS950 firmware validated", Category.Info, Priority.None);

                    if (areSamplerSettingsToBeRestored)
                    {
                        // Restore settings.
                        Logger.Log("AS950 settings being restored", Category.Info, Priority.None);
                        progress = new UpdateFirmwareProgress { ConnectionTaskType = ConnectionTaskType.WritingLoggerProgramSettings };
                        progressStatus.Report(progress);

                        // The saved settings are re-serialized using the versions the new firmware
                        // reports in its descriptor, so they are written back in the format that
                        // firmware states. General settings are written before program settings.
                        Logger.Log(string.Format("Writing General Settings version: {0}", instrumentDescriptor.GeneralSettingsVersion), Category.Info, Priority.None);
                        MemoryStream generalSettingsMemoryStream = new MemoryStream();
                        generalSettingsMemoryStream.Position = 0;
                        generalSettings.SaveToStream(generalSettingsMemoryStream, instrumentDescriptor.GeneralSettingsVersion);
                        // Rewound because the upload reads the stream from its current position.
                        generalSettingsMemoryStream.Seek(0, SeekOrigin.Begin);
                        UploadFileBytesToInstrument(FileType.GeneralSettings, generalSettingsMemoryStream, null);

                        Logger.Log(string.Format("Writing Program Settings version: {0}", instrumentDescriptor.ProgramTemplateVersion), Category.Info, Priority.None);
                        MemoryStream programSettingsMemoryStream = new MemoryStream();
                        programSettingsMemoryStream.Position = 0;
                        programSettings.SaveToStream(programSettingsMemoryStream, instrumentDescriptor.ProgramTemplateVersion);
                        programSettingsMemoryStream.Seek(0, SeekOrigin.Begin);
                        UploadFileBytesToInstrument(FileType.ProgramSettings, programSettingsMemoryStream, null);
                        // NUL characters are stripped from the restored site id before it is
                        // posted to the dispatcher.
                        UpdateSiteId(generalSettings.SiteId.Replace("\0", string.Empty));
                        Logger.Log("AS950 settings being restored succeeded", Category.Info, Priority.None);
                    }

                    var payload = new AS950ConnectionPayloadBase();
                    completionStatus.Report(payload);
                    Logger.Log("AS950 firmware update succeeded", Category.Info, Priority.None);
                }
                catch (AS950Exception ex)
                {
                    Logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    var payload = new AS950ConnectionPayloadBase { Exception = ex };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 firmware update failed", Category.Info, Priority.None);
                }
                catch (Exception ex)
                {
                    AS950Exception exception = new AS950Exception(Resources.AS950_Communications_AS950Connection_UpdateFirmware_Error_GeneralUpdateFirmwareFailure,
                                                                    "An exception caused the firmware update to fail and is given in the inner exception.",
                                                                    ex);
                    Logger.Log(exception.ToString(), Category.Exception, Priority.High);
                    var payload = new AS950ConnectionPayloadBase { Exception = exception };
                    completionStatus.Report(payload);
                    Logger.Log("AS950 firmware update failed", Category.Info, Priority.None);
                }
            };

            Queue.Enqueue(action);
            Logger.Log("AS950 update firmware operation added to the queue", Category.Info, Priority.Low);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread rather than through the queue, and throws
        /// instead of reporting. ConnectState is updated by BeginInvoke, so this check sees the
        /// state last applied on the dispatcher.
        /// </summary>
        public void ShowDownloadDataDialog(object owner, bool allowFileOpen)
        {
            if (ConnectState != ConnectState.Connected)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_ShowDownloadDataDialog_Error_NotConnected, string.Format("Data could not be downloaded because an instrument is not connected. ConnectState = {0}", ConnectState));
            }

            AS950DialogService.ShowDownloadDialog(owner, allowFileOpen);
        }
        #endregion // Interface Methods

        #region Protected Properties

        /// <summary>
        /// Set by Dispose(bool) so that repeated Dispose calls do not cancel or dispose again.
        /// </summary>
        protected bool Disposed { get; set; }

        #endregion // Protected Properties

        #region Public Methods

        /// <summary>
        /// Standard dispose pattern: release resources, then stop the finalizer from running for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Copies the event to a local so that a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }
            handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stops the operation pump and releases the serial connection once, and sets Disposed on
        /// every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    // Cancelling stops the pump before it takes another action. An operation
                    // already running stops only at its next CancelIfRequested call.
                    OperationPumpCancellationTokenSource.Cancel();
                    if (ModbusSerial != null)
                    {
                        ModbusSerial.Dispose();
                        ModbusSerial = null;
                    }
                }
            }

            Disposed = true;
        }
        #endregion // Protected Methods

        #region Private Constants

        /// <summary>
        /// Static so that the check in the constructor covers every instance.
        /// </summary>
        private static readonly object InstanceLock = new object();

        #endregion // Private Constants

        #region Private Properties

        private ILoggerFacade Logger { get; set; }

        /// <summary>
        /// FIFO of pending operations. Any thread may enqueue, and only the pump thread dequeues
        /// and runs them, so operations never overlap.
        /// </summary>
        private ConcurrentQueue<Action> Queue { get; set; }

        /// <summary>
        /// Checked by the pump loop and by CancelIfRequested inside long operations.
        /// </summary>
        private CancellationToken OperationPumpCancellationToken { get; set; }

        private CancellationTokenSource OperationPumpCancellationTokenSource { get; set; }

        private IAS950DialogService AS950DialogService { get; set; }

        /// <summary>
        /// Null until InitializeModbusSerial runs on the pump thread, and null again after Dispose.
        /// </summary>
        private Modbus.Garlavia.AS950.AS950ModbusSerial ModbusSerial { get; set; }

        /// <summary>
        /// While true, OnConnectionChanged ignores connection events, so the port opening during a
        /// connect attempt does not publish Connected before the instrument has been verified.
        /// </summary>
        private bool IsConnectInProgress { get; set; }

        /// <summary>
        /// While true, connection events are ignored so the repeated open and close of reconnect
        /// attempts after a reboot do not flip ConnectState.
        /// </summary>
        private bool IsRebootInProgress { get; set; }

        #endregion // Private Properties

        #region Private Connect/Disconnect

        /// <summary>
        /// Runs on the pump thread. It opens the port, polls the instrument descriptor for up to
        /// 120 s until the instrument leaves detection mode, and publishes the site id on success;
        /// every failure throws AS950Exception.
        /// </summary>
        private void ConnectNow()
        {
            // Returns before the try, so an already connected port changes no state and the
            // finally block does not run.
            if (ModbusSerial.Connected)
            {
                return;
            }

            IsConnectInProgress = true;
            UpdateSiteId(string.Empty);

            try
            {
                UpdateConnectionState(ConnectState.Connecting);

                // The selected port name must appear in the serial layer's current port list; an
                // empty or unplugged name fails here before any open is attempted.
                if (ModbusSerial.PortList.FirstOrDefault(p => p.PortName == ModbusSerial.SerialPortName) == null)
                {
                    throw
                        new AS950Exception(Resources.AS950_Communications_AS950Connection_Connect_Error_GeneralConnectFailure,
                            string.Format("Port '{0}' is not available.", ModbusSerial.SerialPortName));
                }

                if (!ModbusSerial.SerialOpen())
                {
                    throw
                        new AS950Exception(Resources.AS950_Communications_AS950Connection_Connect_Error_GeneralConnectFailure,
                            string.Format("Could not open communication port: '{0}'.", SelectedPort.DisplayName));
                }

                // This initial value is used only if the loop never runs; every pass of the loop
                // overwrites it.
                ModbusErrors.ModbusErrorCodes lastResult = ModbusErrors.ModbusErrorCodes.FileXfrTxFail;
                int startTickCount = Environment.TickCount;

                // Each pass reads the descriptor once. A Modbus error breaks out and throws with
                // that error code, and a wrong instrument id throws at once. Detection mode loops
                // again with no delay, and any other result succeeds and returns.
                while(Environment.TickCount - startTickCount < 120000) // 2 minute timeout
                {
                    // Lets Dispose end a long detection wait by throwing
                    // OperationCanceledException to the caller's catch.
                    CancelIfRequested();
                    IInstrumentDescriptor instrumentDescriptor;
                    lastResult = ModbusSerial.AS950Modbus.ReadInstrumentDescriptor(DeviceAddress, out instrumentDescriptor);

                    if (lastResult != ModbusErrors.ModbusErrorCodes.NoErr)
                    {
                        break;
                    }

                    // The descriptor's InstrumentId must equal 0x85; any other value fails with
                    // WrongInstrumentType.
                    if (instrumentDescriptor.InstrumentId != 0x85)
                    {
                        throw new AS950Exception(Resources.AS950_Communications_AS950Connection_Connect_Error_WrongInstrumentType, "The detected instrument is not a Garlavia AS950");
                    }

                    IsDetectingHardwareInProgress = InDetectionMode(instrumentDescriptor);
                    if (IsDetectingHardwareInProgress)
                    {
                        // Records a code for the final message: if detection mode lasts the whole
                        // 120 s, the thrown exception names BufSizeTxTooBig.
                        lastResult = ModbusErrors.ModbusErrorCodes.BufSizeTxTooBig;
                    }
                    else
                    {
                        UpdateSiteId(instrumentDescriptor.SiteId);
                        Logger.Log("AS950 connection established", Category.Info, Priority.None);
                        return;
                    }
                }

                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_Connect_Error_GeneralConnectFailure, string.Format("Modbus function returned error code: {0}.", lastResult));
            }
            finally
            {
                // The flag must be cleared before OnConnectionChanged, which returns early while
                // it is set; this is where the final Connected or Disconnected state gets
                // published.
                IsConnectInProgress = false;
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Clears the site id, closes the port if it is connected, and always publishes the
        /// resulting state through OnConnectionChanged.
        /// </summary>
        private void DisconnectNow()
        {
            try
            {
                UpdateSiteId(string.Empty);
                // A port that is already closed skips the Disconnecting state, but the finally
                // block still publishes the current state.
                if (!ModbusSerial.Connected)
                {
                    return;
                }

                UpdateConnectionState(ConnectState.Disconnecting);
                ModbusSerial.SerialClose();
            }
            finally
            {
                OnConnectionChanged();
            }
        }
        #endregion // Private Connect/Disconnect

        #region Private InitializeModbusSerial

        /// <summary>
        /// Creates and configures the serial Modbus object, subscribes to its events, and then runs
        /// the pump. StartOperationPump blocks until cancellation, so it must stay the last call.
        /// </summary>
        private void InitializeModbusSerial()
        {
            // Serial settings are 115200 baud, 8 data bits, no parity, one stop bit, and
            // NumRetries of 0. RunProgramSequence temporarily raises the 200 read timeout.
            ModbusSerial = new Modbus.Garlavia.AS950.AS950ModbusSerial
                                   {
                                       ReadTimeout = 200,
                                       WriteTimeout = 200,
                                       SerialParity = eParity.None,
                                       SerialStopBits = eStopBits.One,
                                       SerialDataBits = 8,
                                       SerialDtrEnable = false,
                                       SerialRtsEnable = false,
                                       SerialDiscardNull = false,
                                       NumRetries = 0,
                                       SerialBaudRate = 115200
                                   };
            // Master-level settings: extensions on, automatic buffer resizing, no command delay, a
            // file-transfer delay of 5, a retry delay of 20 and a block size of 4080.
            ModbusSerial.AS950Modbus.UseModbusProtocolExtensions = true;
            ModbusSerial.AS950Modbus.AutoResizeBuffer = true;
            ModbusSerial.AS950Modbus.CommandDelay = 0;
            ModbusSerial.AS950Modbus.FileXferCommandDelay = 5;
            ModbusSerial.AS950Modbus.RetryDelay = 20;
            ModbusSerial.AS950Modbus.VarBlockSize = 4080;

            IsConnectInProgress = false;

            // Events are attached before the pump starts, so connection and port-list changes are
            // tracked from the first queued operation on.
            MonitorCommunicationEvents();
            StartOperationPump();
        }

        private void MonitorCommunicationEvents()
        {
            MonitorConnectionChanges();
            MonitorPortListChanges();
        }

        private void MonitorConnectionChanges()
        {
            // Every connection change raised by the serial layer republishes ConnectState, unless
            // a connect or reboot wait is in progress.
            ModbusSerial.OnConnectedChangeEvent += (sender, args) => OnConnectionChanged();
        }

        private void MonitorPortListChanges()
        {
            // Fills the list once right away, since the change event fires only on later changes.
            RefreshAvailablePorts();
            ModbusSerial.OnPortListChangedEvent += (sender, args) => RefreshAvailablePorts();
        }

        /// <summary>
        /// Maps the serial layer's Connected flag to Connected or Disconnected and posts it to the
        /// dispatcher. The Connecting and Disconnecting states are set only by explicit calls to
        /// UpdateConnectionState.
        /// </summary>
        private void OnConnectionChanged()
        {
            if (IsConnectInProgress || IsRebootInProgress)
            {
                return;
            }

            ConnectState connectState = ModbusSerial.Connected ? ConnectState.Connected : ConnectState.Disconnected;

            UpdateConnectionState(connectState);
        }

        /// <summary>
        /// Builds the new list on the calling thread (the pump thread at start, or whichever thread
        /// raises the port-list event) and swaps the contents in on the dispatcher thread.
        /// </summary>
        private void RefreshAvailablePorts()
        {
            Logger.Log("AS950 refreshing list of available ports", Category.Info, Priority.None);
            var availablePorts = new ObservableCollection<CommunicationsPortComparable>();
            
            foreach (PortInfo portInfo in ModbusSerial.PortList)
            {
                Logger.Log(string.Format("Detected: {0} ({1})", portInfo.PortName, portInfo.DeviceDesc), Category.Info, Priority.None);
                // USB serial ports are kept only when their description contains "AS950"; ports
                // that are not USB serial are always kept. A USB port described "AS950 Logger" is
                // kept, while a USB port described "Modem" is dropped.
                if (portInfo.IsUSBSER && !portInfo.DeviceDesc.Contains("AS950"))
                {
                    continue;
                }

                var portComparable = new CommunicationsPortComparable(portInfo.PortName, portInfo.IsUSBSER, portInfo.DeviceDesc);
                availablePorts.Add(portComparable);
            }

            // The filled local list is captured by the posted action, so the bound collection is
            // cleared and refilled in one dispatcher step.
            _dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                    new Action(() =>
                                               {
                                                   AvailablePorts.Clear();
                                                   foreach (var portComparable in availablePorts)
                                                   {
                                                       AvailablePorts.Add(portComparable);
                                                   }
                                               }));
        }
        #endregion // Private InitializeModbusSerial

        #region Private Helper Methods Which Use Dispatcher

        /// <summary>
        /// Logs right away but applies the state later on the dispatcher; a Disconnected state also
        /// sets SiteId to null.
        /// </summary>
        private void UpdateConnectionState(ConnectState connectState)
        {
            Logger.Log(string.Format("AS950 Connect State: {0}", connectState), Category.Info, Priority.None);
            _dispatcher.BeginInvoke(DispatcherPriority.Normal,
               new Action(() =>
               {
                   ConnectState = connectState;
                   if (connectState == ConnectState.Disconnected)
                   {
                       SiteId = null;
                   }
               }));
        }

        /// <summary>
        /// The port name is resolved before enqueueing, so a later SelectedPort change cannot alter
        /// this queued assignment; assignments therefore take effect in the order they were made.
        /// </summary>
        private void UpdateModbusPort(CommunicationsPortComparable port)
        {
            var portName = port != null ? port.PortName : string.Empty;
            Queue.Enqueue(() => ModbusSerial.SerialPortName = portName);
        }

        /// <summary>
        /// Posted to the dispatcher so the SiteId change and its PropertyChanged event happen on
        /// the UI thread.
        /// </summary>
        private void UpdateSiteId(string siteId)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal,
               new Action(() => SiteId = siteId));
        }
        #endregion // Private Helper Methods Which Use Dispatcher

        #region Targeted toward re-factoring

        /// <summary>
        /// Reads the instrument clock register. MinValue only fills the ref argument before the
        /// call, and a Modbus error throws with the download-failure message.
        /// </summary>
        private System.DateTime ReadTime()
        {
            System.DateTime instrumentTime = System.DateTime.MinValue;
            ModbusErrors.ModbusErrorCodes status = ModbusSerial.AS950Modbus.ReadTime(DeviceAddress, Registers.ControllerTime, false, ref instrumentTime);
            
            if (status != ModbusErrors.ModbusErrorCodes.NoErr)
            {
                throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not read the time. Modbus error: '{0}'", status));
            }

            return instrumentTime;
        }

        /// <summary>
        /// Loads each non-null stream into a new SiteFile according to its key. Each stream is
        /// rewound first because the downloads leave it positioned after the data.
        /// </summary>
        private static ISiteFile CreateSiteFileInstance(IEnumerable<KeyValuePair<DownloadTaskType, Stream>> downloadedStreams)
        {
            var siteFile = new SiteFile();

            // Load each downloaded data component into the SiteFile object.
            foreach (var entry in downloadedStreams.Where(e => e.Value != null))
            {
                entry.Value.Seek(0, SeekOrigin.Begin);

                switch (entry.Key)
                {
                    // None entries are skipped without loading anything; any key not listed below
                    // throws ArgumentOutOfRangeException.
                    case DownloadTaskType.None:
                        break;
                    case DownloadTaskType.InstrumentDescriptor:
                        siteFile.LoadInstrumentDescriptor(entry.Value);
                        break;
                    case DownloadTaskType.ProgramSettings:
                        siteFile.LoadProgramSettings(entry.Value);
                        break;
                    case DownloadTaskType.GeneralSettings:
                        siteFile.LoadGeneralSettings(entry.Value);
                        break;
                    case DownloadTaskType.MfgSettings:
                        siteFile.LoadMfgSettings(entry.Value);
                        break;
                    case DownloadTaskType.DataLog:
                        siteFile.LoadDataLog(entry.Value);
                        break;
                    case DownloadTaskType.EventLog:
                        siteFile.LoadEventLog(entry.Value);
                        break;
                    case DownloadTaskType.FileLog:
                        siteFile.LoadFileLog(entry.Value);
                        break;
                    case DownloadTaskType.AlarmLog:
                        siteFile.LoadAlarmLog(entry.Value);
                        break;
                    case DownloadTaskType.SampleLog:
                        siteFile.LoadSampleLog(entry.Value);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return siteFile;
        }

        #endregion // Targeted toward re-factoring

        #region Utilities

        /// <summary>
        /// Logs only when cancellation has been requested, then throws OperationCanceledException
        /// through ThrowIfCancellationRequested.
        /// </summary>
        private void CancelIfRequested()
        {
            if (OperationPumpCancellationToken.IsCancellationRequested)
            {
                Logger.Log("AS950 operation currently executing will be cancelled.", Category.Info, Priority.High);
                OperationPumpCancellationToken.ThrowIfCancellationRequested();
            }
        }

        #endregion // Utilities

        #region OperationPump

        /// <summary>
        /// Polling loop on the pump thread. It sleeps 250 ms while the queue is empty, otherwise
        /// runs one action at a time, and exits once the pump token is cancelled.
        /// </summary>
        private void StartOperationPump()
        {
            try
            {
                while (!OperationPumpCancellationToken.IsCancellationRequested)
                {
                    // Polling rather than blocking means a newly queued action can wait up to 250
                    // ms before it starts.
                    if (Queue.IsEmpty)
                    {
                        Thread.Sleep(250);
                        continue;
                    }

                    Action action;

                    if (Queue.TryDequeue(out action))
                    {
                        Logger.Log("AS950 pulled operation from the queue", Category.Info, Priority.Low);
                        // An action dequeued after cancellation is dropped without running, and
                        // the loop then exits.
                        if (OperationPumpCancellationToken.IsCancellationRequested)
                        {
                            continue;
                        }
                        action();
                    }
                    else
                    {
                        // Backs off 100 ms if the queue was not empty but nothing could be taken.
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        #endregion // OperationPump

        #region Private Methods Which Call Modbus Functions

        /// <summary>
        /// True when any port sensor in the descriptor reports IdSnsrAbsent; an empty sensor list
        /// gives false.
        /// </summary>
        private bool InDetectionMode(IInstrumentDescriptor instrumentDescriptor)
        {
            return instrumentDescriptor.PortSensors.Any(sensorType => sensorType == SensorType.IdSnsrAbsent);
        }

        /// <summary>
        /// Writes a stream to the instrument as the given file type. The stream must already be
        /// positioned at the start of the data, as UpdateFirmware does with Seek.
        /// </summary>
        private void UploadFileBytesToInstrument(FileType fileType, Stream stream, Action<object, FileTransferState, ulong, ulong> progressAction)
        {
            XferProgressEventHandler progressHandler = null;
            if(progressAction != null)
            {
                // Wraps the Action in the XferProgressEventHandler delegate type so it can be
                // attached to the master's event and removed again in the finally block.
                progressHandler = (sender, transferState, bytesWritten, totalBytes) => progressAction(sender, transferState, bytesWritten, totalBytes);
            }

            try
            {
                if (progressHandler != null)
                {
                    ModbusSerial.AS950Modbus.OnXferProgressEvent += progressHandler;
                }
                // A Modbus error throws an AS950Exception naming the file type and the error code.
                ModbusErrors.ModbusErrorCodes fileOperationError = ModbusSerial.AS950Modbus.WriteFile(DeviceAddress, (ushort)fileType, hashRequired: false, stream: stream);

                if (fileOperationError != ModbusErrors.ModbusErrorCodes.NoErr)
                {
                    throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not write file '{0}'. Modbus error: '{1}'", fileType, fileOperationError));
                }
            }
            finally
            {
                if (progressHandler != null)
                {
                    ModbusSerial.AS950Modbus.OnXferProgressEvent -= progressHandler;
                }
            }
        }

        /// <summary>
        /// Same as the stream overload, but the master reads the data from the named file.
        /// </summary>
        private void UploadFileBytesToInstrument(FileType fileType, string filename, Action<object, FileTransferState, ulong, ulong> progressAction)
        {
            XferProgressEventHandler progressHandler = null;
            if (progressAction != null)
            {
                progressHandler = (sender, transferState, bytesWritten, totalBytes) => progressAction(sender, transferState, bytesWritten, totalBytes);
            }

            try
            {
                if (progressHandler != null)
                {
                    ModbusSerial.AS950Modbus.OnXferProgressEvent += progressHandler;
                }
                ModbusErrors.ModbusErrorCodes fileOperationError = ModbusSerial.AS950Modbus.WriteFile(DeviceAddress, (ushort)fileType, hashRequired: false, filename: filename);

                if (fileOperationError != ModbusErrors.ModbusErrorCodes.NoErr)
                {
                    throw new AS950Exception(Resources.AS950_Communications_AS950Connection_DownloadData_Error_GeneralDownloadFailure, string.Format("Could not write file '{0}'. Modbus error: '{1}'", fileType, fileOperationError));
                }
            }
            finally
            {
                if (progressHandler != null)
                {
                    ModbusSerial.AS950Modbus.OnXferProgressEvent -= progressHandler;
                }
            }
        }

        /// <summary>
        /// Sleeps for waitTimeToReconnect ms, then calls ConnectNow once a second for up to 180 s.
        /// Firmware update passes 120 000 ms, which gives 120 + 180 = 300 s in all, matching
        /// WaitAfterRebootTimeMaximum. A failed attempt closes the port, so the next one starts
        /// again. If no attempt succeeds, the port is closed and an AS950Exception is thrown.
        /// </summary>
        private void WaitForRebootToComplete(int waitTimeToReconnect)
        {
            // Closes the port, sleeps waitTimeToReconnect ms, and then retries ConnectNow.
            // Connection events are suppressed during the retries, and the final state is
            // published in the finally block.
            try
            {
                Logger.Log("AS950 waiting for reboot and reconnect", Category.Info, Priority.None);
                // Read before disconnecting so the failure message can name the port.
                string portName = ModbusSerial.SerialPortName;
                DisconnectNow();

                Thread.Sleep(waitTimeToReconnect);
                // Set only after the sleep, so the disconnect above is still published as
                // Disconnected while the instrument reboots.
                IsRebootInProgress = true;
                int startTickCount = Environment.TickCount;

                do
                {
                    try
                    {
                        ConnectNow();
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(string.Format("WaitForRebootToComplete exception. {0}", ex), Category.Exception, Priority.High);
                        // Closes the port after a failed attempt, so the next ConnectNow starts
                        // from a closed port instead of returning early on a half-open one.
                        DisconnectNow();
                    }
                    Thread.Sleep(1000);
                } while (Environment.TickCount - startTickCount < (180 * 1000));
                
                DisconnectNow();
                throw new AS950Exception(string.Format(Resources.AS950_Communications_AS950Connection_Exception_ReconnectFailed, portName), string.Format("Could not reconnect to the AS950 on COM{0}.", portName));
            }
            finally
            {
                // Cleared before OnConnectionChanged, which ignores calls while the flag is set.
                IsRebootInProgress = false;
                OnConnectionChanged();
            }
        }
        /// <summary>
        /// The program template is the ProgramSettings file, read like any other downloaded file.
        /// </summary>
        private Stream ReadProgramTemplateFromInstrument()
        {
            return DownloadFileBytes(FileType.ProgramSettings);
        }

        /// <summary>
        /// Starts a program sequence and, when checkProgramSequenceResult is true, polls it until
        /// it leaves the in-progress code. It returns the last Modbus error and, through the out
        /// argument, the last result code.
        /// </summary>
        private ModbusErrors.ModbusErrorCodes RunProgramSequence(ushort programSequenceCode, ushort programSequenceStartParameter, ushort programSequenceRequestStatusParameter, ushort programSequenceInProgressResultCode, bool checkProgramSequenceResult, out ushort programSequenceResultCode)
        {
            // Each call waits up to 5000 when the result is checked and 1000 when it is not.
            ulong programSequenceTimeout = (ulong)(checkProgramSequenceResult ? 5000 : 1000);

            // Record the current timeout and then temporarily change it.
            uint initialTimeout = ModbusSerial.ReadTimeout;
            try
            {
                // The serial read timeout is 500 during the sequence; the finally block restores
                // the earlier value even when a call throws.
                ModbusSerial.ReadTimeout = 500;

                // Run the program sequence
                ModbusErrors.ModbusErrorCodes result = ModbusSerial.AS950Modbus.RunProgramSequence(DeviceAddress, programSequenceCode,
                                                                              programSequenceStartParameter,
                                                                              programSequenceTimeout,
                                                                              out programSequenceResultCode);
                // On an error, or when the result is not checked, the first call's error and
                // result code go straight back to the caller.
                if (result != ModbusErrors.ModbusErrorCodes.NoErr || !checkProgramSequenceResult)
                {
                    return result;
                }

                // Program Sequence Code Processing...
                result = ModbusErrors.ModbusErrorCodes.NoErr;

                // Polls once a second with the status parameter while the code equals the
                // in-progress code. ClearData, for example, starts with 44835 and gets 2, sleeps,
                // sends 0 and gets 1, and the loop ends. No total time limit applies here.
                while (result == ModbusErrors.ModbusErrorCodes.NoErr && programSequenceResultCode == programSequenceInProgressResultCode)
                {
                    // Wait a second before checking for status completion
                    Thread.Sleep(1000);

                    result = ModbusSerial.AS950Modbus.RunProgramSequence(DeviceAddress, programSequenceCode,
                                                                                programSequenceRequestStatusParameter,
                                                                                programSequenceTimeout,
                                                                                out programSequenceResultCode);
                }

                return result;
            }
            finally 
            {
                // Put everything back the way you found it.
                ModbusSerial.ReadTimeout = initialTimeout;
            }
        }

        #endregion // Private Methods Which Call Modbus Functions

    }
}
