/*
 * Opens the AS950 dialogs for clearing data, downloading, firmware update and factory-defaults
 * restore, each under the given owner.
 */
namespace Garlavia.Melmedor.AS950.Dialogs
{
    public interface IAS950DialogService
    {
        void ShowClearDataDialog(object owner);
        void ShowDownloadDialog(object owner, bool allowFileOpen);
        void ShowFirmwareUpdateDialog(object owner);
        void ShowRestoreFactoryDefaultsDialog(object owner);
    }
}
