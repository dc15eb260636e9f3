namespace PelvaTec.Entity.Enums
{
    public enum AutoConnectOption
    {
        RecentlyConnected,
        RecommendedLocation,
        SpecificLocation
    }
}
