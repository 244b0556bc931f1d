/*
 * Defines a connection to an AS950 instrument, where each operation takes a completion status
 * typed to its own result payload. The longer operations also take a progress reporter for
 * intermediate updates. Every method returns void, so callers get results only through these
 * callbacks. The interface also brings instrument identity, disposal and property-change
 * notification.
 */
using System;
using System.ComponentModel;
using Garlavia.Melmedor.AS950.ClearData;
using Garlavia.Melmedor.AS950.Communications.Payloads;
using Garlavia.Melmedor.AS950.Communications.Progress;
using Garlavia.Melmedor.AS950.DownloadData;
using Garlavia.Melmedor.AS950.FirmwareUpdate;
using Garlavia.Melmedor.Infrastructure.Communications;
using Garlavia.Melmedor.Infrastructure.Drivers;

namespace Garlavia.Melmedor.AS950.Communications
{
	public interface IAS950Connection : IInstrument, IDisposable, INotifyPropertyChanged
	{
        void ClearData(ClearDataType clearDataType, ICompletionStatus<ClearDataPayload> completionStatus);
        void DownloadData(DownloadType downloadType, ICompletionStatus<DownloadDataPayload> completionStatus, IProgress<FileTransferProgress> progressStatus);
        void ReadInstrumentDescriptor(ICompletionStatus<ReadInstrumentDescriptorPayload> completionStatus);
        /// <summary>
        /// Completion carries only the base payload, so an exception or its absence is the whole
        /// result.
        /// </summary>
        void UpdateFirmware(FirmwareFile firmwareFile, bool areSamplerSettingsToBeRestored, ICompletionStatus<AS950ConnectionPayloadBase> completionStatus, IProgress<UpdateFirmwareProgress> progressStatus);
        void RestoreFactoryDefaults(ICompletionStatus<AS950ConnectionPayloadBase> completionStatus, IProgress<RestoreFactoryDefaultsProgress> progressStatus);
        void ReadProgramTemplate(ICompletionStatus<ReadProgramTemplatePayload> completionStatus);
	}
}
