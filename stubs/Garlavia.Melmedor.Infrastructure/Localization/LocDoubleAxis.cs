// Stand-in for the host program's LocDoubleAxis (Garlavia.Melmedor.Infrastructure); not the real one.
using C1.WPF.C1Chart;

namespace Garlavia.Melmedor.Infrastructure.Localization
{
    /// <summary>
    /// The chart value axis the host's views use.
    /// </summary>
    public class LocDoubleAxis : Axis
    {
    }
}
