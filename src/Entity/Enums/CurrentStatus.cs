namespace PelvaTec.Entity.Enums
{
    public enum CurrentStatus
    {
        Connected,
        Connecting,
        ConnectionDrop,
        Disconnect,
        Disconnected
    }
}
