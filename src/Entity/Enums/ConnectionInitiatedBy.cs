namespace PelvaTec.Entity.Enums
{
    public enum ConnectionInitiatedBy
    {
        None,
        // A connect the user started on a screen (country, city, channel).
        User,
        LocationsScreen = User,
        Countries = User,
        // An auto-connect at launch (country sets System, city SystemStart).
        System,
        SystemStart = System,
        Tray,
        Vpn
    }
}
