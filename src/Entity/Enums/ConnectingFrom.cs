namespace PelvaTec.Entity.Enums
{
    public enum ConnectingFrom
    {
        Channel,
        ChannelDialer,
        City,
        CountriesConnect,
        Country,
        Custom,
        Dedicated,
        DedicatedIP,
        Favorite,
        Location,
        OtherLocation,
        Quick,
        Recent,
        SelectedLocation,
        Whitelist
    }
}
