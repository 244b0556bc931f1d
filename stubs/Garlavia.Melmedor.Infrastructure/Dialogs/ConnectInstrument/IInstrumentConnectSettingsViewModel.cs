// Stand-in for the host program's IInstrumentConnectSettingsViewModel (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.Infrastructure.Dialogs.ConnectInstrument
{
    public interface IInstrumentConnectSettingsViewModel
    {
    }
}
