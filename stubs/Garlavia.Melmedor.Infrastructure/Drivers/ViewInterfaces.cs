// Stand-in for the host program's driver view interfaces (Garlavia.Melmedor.Infrastructure); not the real one.
using Garlavia.Melmedor.DataModel;

namespace Garlavia.Melmedor.Infrastructure.Drivers
{
    /// <summary>The view a driver exports under DriverInformation.InstrumentViewName.</summary>
    public interface IInstrumentView
    {
    }

    /// <summary>The view a driver exports under DriverInformation.InstrumentToolsViewName.</summary>
    public interface IInstrumentToolsView
    {
    }

    /// <summary>The panel a driver exports under its instrument id to show a sensor diagnostic record.</summary>
    public interface ISensorDiagnosticsView
    {
        SensorDiagnosticRecord SelectedDiagnosticRecord { get; set; }
    }
}
