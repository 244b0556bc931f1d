/*
 * Holds the extension used for AS950 data files, written without a leading dot.
 */
namespace Garlavia.Melmedor.AS950.DataFiles
{
    public static class DataFileType
    {
        public const string FileExtensionAS9 = "as9";
    }
}
