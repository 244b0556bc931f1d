// Stand-in for the host program's IInstrumentConnectSettingsView (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.Infrastructure.Instruments
{
    /// <summary>
    /// The connect settings view a driver exports under DriverInformation.ConnectDialogViewName.
    /// </summary>
    public interface IInstrumentConnectSettingsView
    {
        bool CanConnect { get; }
    }
}
