/*
 * Chooses whether a download fetches all data or only what came since the last download.
 */
namespace Garlavia.Melmedor.AS950.DownloadData
{
    public enum DownloadType
    {
        DownloadAll = 0,
        DownloadSinceLast = 1,
    }
}
