namespace PelvaTec.Entity.Enums
{
    public enum ConnectionInitiatedBy
    {
        Countries,
        LocationsScreen,
        None,
        System,
        SystemStart,
        Tray,
        User,
        Vpn
    }
}
