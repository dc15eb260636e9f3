/*
 * Connection states; Disconnect aliases Disconnected, both 0 and the default.
 */
namespace PelvaTec.Entity.Enums
{
    public enum CurrentStatus
    {
        Disconnected,
        Disconnect = Disconnected,
        Connecting,
        Connected,
        ConnectionDrop
    }
}
