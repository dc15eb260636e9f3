using System.ComponentModel;

namespace PelvaTec.Entity.Enums
{
    /// <summary>
    /// Where a connection was started (AtomModel.ConnectedTo, reported as selected_interface) and
    /// which screen shows it (ConnectionStatus.ConnectedTo). Aliases are one value.
    /// </summary>
    public enum ConnectedTo
    {
        // Nothing: not set, disconnected or cancelled (the cancels write None or SplashActivity).
        [Description("none")] None,
        [Description("none")] Null = None,
        [Description("none")] _None = None,
        [Description("none")] SplashActivity = None,
        // The quick-connect screen and its fastest-server connect.
        [Description("quick_connect")] Quick,
        [Description("quick_connect")] QuickConnect = Quick,
        [Description("quick_connect")] Fastest = Quick,
        // The locations screen (countries and cities, the CONNECT tab; CONNECTMAIN when opened
        // while not connecting, Channel for a channel it connects).
        [Description("locations")] Location,
        [Description("locations")] LocationsScreen = Location,
        [Description("locations")] _LocationConnectTo = Location,
        [Description("locations")] CONNECTTAB = Location,
        [Description("locations")] CONNECTMAIN = Location,
        [Description("locations")] Channel = Location,
        [Description("recent")] Recent,
        [Description("recent")] Recents = Recent,
        // The tray icon's recent-locations menu.
        [Description("tray_icon")] TrayIcon,
        [Description("tray_icon")] _CountryConnectTo5 = TrayIcon,
        [Description("filtered_locations")] _CountryConnectTo3,
        [Description("quantum_resistant")] _QRConnectTo,
        [Description("recommended")] _RecommendationConnectTo,
        [Description("favorites")] Favorites,
        [Description("automatic_launch")] AutomaticLaunch,
        [Description("dedicated_ip")] DedicatedIp,
        [Description("fastest_city")] FastestCity
    }
}
