/*
 * Backs the AS950 instrument tools screen with commands. Three of them open dialogs through
 * IAS950DialogService, owned by the application's main window. The Modbus map command runs a
 * two-step asynchronous chain over the current AS950 connection: it reads the program template and
 * keeps its settings in _instrumentProgramSettings, then reads the instrument descriptor and opens
 * the map viewer with both. Each callback depends on state set by the step before it, so the steps
 * must run in that order. A failure at either step is logged and ends the chain without opening
 * the viewer.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Garlavia.Melmedor.AS950.Communications;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Dialogs;
using Garlavia.Melmedor.AS950.Dialogs.ModbusMap;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Services.InstrumentConnection;
using Garlavia.Melmedor.Infrastructure.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Logging;
using CommonServiceLocator;
using Modbus.Garlavia.AS950.ProgramSettings;

namespace Garlavia.Melmedor.AS950.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AS950InstrumentToolsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set when the Modbus map command runs, and reused by the descriptor read started from the
        /// template callback.
        /// </summary>
        private IAS950Connection _as950Connection;
        /// <summary>
        /// Holds the template's settings between the two read callbacks until the viewer is opened.
        /// </summary>
        private IProgramSettings _instrumentProgramSettings;
        public IAS950DialogService DialogService { get; private set; }
        public ICommand OpenRestoreDialogCommand { get; private set; }
        public ICommand OpenClearDialogCommand { get; private set; }
        public ICommand OpenFirmwareUpdateDialogCommand { get; private set; }
        public ICommand ModbusMapCommand { get; private set; }
        private ILoggerFacade AppLogger { get; set; }
        private IInstrumentConnectionManager InstrumentConnectionManager { get; set; }

        public AS950InstrumentToolsViewModel()
        {
            // Dependencies come from the service locator rather than MEF import, so the dialog
            // service must be registered before this view model is constructed.
            DialogService = ServiceLocator.Current.GetInstance<IAS950DialogService>();
            OpenRestoreDialogCommand = new DelegateCommand(OpenRestoreDialog);
            OpenClearDialogCommand = new DelegateCommand(OpenClearDialog);
            OpenFirmwareUpdateDialogCommand = new DelegateCommand(OpenFirmwareUpdateDialog);
            ModbusMapCommand = new DelegateCommand(ModbusMapPdfDialog);
        }

        private void OpenRestoreDialog()
        {
            DialogService.ShowRestoreFactoryDefaultsDialog(Application.Current.MainWindow);
        }

        private void OpenClearDialog()
        {
            DialogService.ShowClearDataDialog(Application.Current.MainWindow);
        }

        private void OpenFirmwareUpdateDialog()
        {
            DialogService.ShowFirmwareUpdateDialog(Application.Current.MainWindow);
        }
        private void ModbusMapPdfDialog()
        {
            // The logger is fetched here, not in the constructor, and the callbacks below use it,
            // so they rely on this method having run first.
            AppLogger = ServiceLocator.Current.GetInstance<ILoggerFacade>();
            AppLogger.Log("Creating AS950 ModbusMapViewModel.", Category.Debug, Priority.None);
            InstrumentConnectionManager = ServiceLocator.Current.GetInstance<IInstrumentConnectionManager>();
            // This is a direct cast: if the manager's current instrument is not an
            // IAS950Connection, it throws InvalidCastException.
            _as950Connection = (IAS950Connection)InstrumentConnectionManager.Instrument;
            var readProgramTemplateComplete = new CompletionStatus<ReadProgramTemplatePayload>(OnReadProgramTemplateComplete);
            _as950Connection.ReadProgramTemplate(readProgramTemplateComplete);
        }
        private void OnReadProgramTemplateComplete(ReadProgramTemplatePayload payload)
        {
            AppLogger.Log("OnReadProgramTemplateComplete", Category.Info, Priority.None);
            if (payload.Exception != null)
            {
                AppLogger.Log(payload.Exception.ToString(), Category.Exception, Priority.High);
                // Passes null as the property name to OnPropertyChanged and stops; neither the
                // descriptor read nor the viewer follows.
                OnPropertyChanged(null);
            }
            else
            {
                _instrumentProgramSettings = payload.InstProgramSettings;
                var readInstDescriptorComplete = new CompletionStatus<ReadInstrumentDescriptorPayload>(OnReadInstrumentDescriptorComplete);
                _as950Connection.ReadInstrumentDescriptor(readInstDescriptorComplete);
            }            
        }

        private void OnReadInstrumentDescriptorComplete(ReadInstrumentDescriptorPayload payload)
        {
            AppLogger.Log("OnReadInstrumentDescriptorComplete", Category.Info, Priority.None);
            if (payload.Exception != null)
            {
                AppLogger.Log(payload.Exception.ToString(), Category.Exception, Priority.High);
                OnPropertyChanged(null);
            }
            else
            {
                var modbusMapViewModel = new ModbusMapViewModel();
                modbusMapViewModel.ShowMapViewerDialog(Application.Current.MainWindow, _instrumentProgramSettings, payload.InstrumentDescriptor);   
            }
        }
    }
}
