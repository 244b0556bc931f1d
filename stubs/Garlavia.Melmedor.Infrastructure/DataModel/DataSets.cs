// Stand-in for the host program's data set types (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.DataModel.Measurement.DataSets
{
    /// <summary>The stored export type setting: 0 tab separated (.tsv), 1 comma separated (.csv).</summary>
    public enum ExportType
    {
        Tsv,
        Csv
    }
}
