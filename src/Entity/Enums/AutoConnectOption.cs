using System.ComponentModel;

namespace PelvaTec.Entity.Enums
{
    /// <summary>
    /// The description is the option's saved Name, which the launch auto-connect switches on.
    /// </summary>
    public enum AutoConnectOption
    {
        [Description("Recently Connected Location")] RecentlyConnected,
        [Description("Recommended Location")] RecommendedLocation,
        [Description("Specific Location")] SpecificLocation
    }
}
