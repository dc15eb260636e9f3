namespace PelvaTec.Entity.Enums
{
    /// <summary>
    /// The kind of connection (AtomModel.connectingFrom, LastConnectionType, the disconnect's
    /// AfterConnectionModel.ConnectionType). Aliases are one value.
    /// </summary>
    public enum ConnectingFrom
    {
        // ConnectCountry sets SelectedLocation; recents read Country.
        Country,
        SelectedLocation = Country,
        // ConnectCity sets CountriesConnect; recents read City, favourites Location.
        City,
        CountriesConnect = City,
        Location = City,
        // ConnectChannel sets Custom; recents and the channel URL read ChannelDialer, status Channel.
        Channel,
        ChannelDialer = Channel,
        Custom = Channel,
        Dedicated,
        DedicatedIP = Dedicated,
        Quick,
        Recent,
        Favorite,
        OtherLocation,
        Whitelist
    }
}
