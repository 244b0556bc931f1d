// Stand-in for the host program's ConnectState (Garlavia.Melmedor.Infrastructure); not the real one.
namespace Garlavia.Melmedor.Infrastructure.Communications
{
    public enum ConnectState
    {
        Disconnected,
        Connecting,
        Connected,
        Ready,
        Disconnecting
    }
}
