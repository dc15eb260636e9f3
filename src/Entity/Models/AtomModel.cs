/*
 * Keeps process-wide connection and session state in static properties that any code can read and
 * overwrite, with no locking or change notification. List properties stay null until something
 * assigns them, and enum properties start at their zero member. IsDisconnected is the only value
 * computed rather than stored. Nothing here resets the values, so those from an earlier connection
 * or session remain until they are overwritten.
 */
using System.Collections.Generic;
using PelvaTec.App.Models;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Entity.Models
{
    public static class AtomModel
    {
        public static TabScreen ActiveTab { get; set; }

        public static string AfterConnectionLocation { get; set; }

        public static string AuthorizeClientId { get; set; }

        public static string AuthorizeClientSecret { get; set; }

        public static string BeforeConnectionLocation { get; set; }

        /// <summary>
        /// Null until it is assigned, like every List property of this class; callers must create
        /// the list before adding entries.
        /// </summary>
        public static List<ChannelModel> Channels { get; set; }

        public static List<CityModel> Cities { get; set; }

        public static string ClientId { get; set; }

        /// <summary>
        /// Starts as None (0); Null, _None and SplashActivity are the same value, so any of them
        /// means that nothing was chosen.
        /// </summary>
        public static ConnectedTo ConnectedTo { get; set; }

        /// <summary>
        /// Defaults to Country (0), which is also SelectedLocation, so reading it before any
        /// connect looks like a country connect.
        /// </summary>
        public static ConnectingFrom connectingFrom { get; set; }

        /// <summary>
        /// Starts at None (0); User and System each stand for several aliases, so checking for
        /// LocationsScreen is the same as checking for User.
        /// </summary>
        public static ConnectionInitiatedBy connectionInitiatedBy { get; set; }

        public static List<CountryModel> Countries { get; set; }

        public static DedicatedIpReply dedicatedIP { get; set; }

        public static string DialedProtocol { get; set; }

        public static string DialedProtocolForConnectionDetails { get; set; }

        public static DislikeReasonModel DislikeReason { get; set; }

        public static CountryModel FastestCountry { get; set; }

        public static LocationModel FastestLocation { get; set; }

        public static List<CountryModel> FreemiumCountries { get; set; }

        public static string HostingID { get; set; }

        public static bool IsBannerManuallyClosed { get; set; }

        public static bool IsCancelled { get; set; }

        public static bool IsConnected { get; set; }

        /// <summary>
        /// IsDisconnected reads this together with IsConnected: when either one is true,
        /// IsDisconnected is false.
        /// </summary>
        public static bool IsConnecting { get; set; }

        /// <summary>
        /// Neither connected nor connecting.
        /// </summary>
        public static bool IsDisconnected => !IsConnected && !IsConnecting;

        public static bool IsEnableNetworkAnalysis { get; set; }

        public static bool IsEventsRegister { get; set; }

        public static bool IsIksEnable { get; set; }

        public static bool IsInternetDown { get; set; }

        public static bool IsLoggedIn { get; set; }

        public static bool isObfSupported { get; set; }

        public static bool IsObfuscatedServer { get; set; }

        public static bool isQrSupported { get; set; }

        public static bool IsQuantumResistantServer { get; set; }

        public static bool IsSameExperienceCheckEnable { get; set; }

        public static bool ISSDKInitialized { get; set; }

        public static bool IsSplitEnable { get; set; }

        public static int LastByteRecieved { get; set; }

        public static int LastByteSent { get; set; }

        public static string LastConnectedChannelName { get; set; }

        public static string LastConnectedCityName { get; set; }

        public static string LastConnectedCountryName { get; set; }

        /// <summary>
        /// Typed as System.Enum so that it can hold a boxed value of any enum; compare it with
        /// Equals, because == on two boxed values compares references.
        /// </summary>
        public static System.Enum LastConnectedTo { get; set; }

        public static LocationFilters LastConnectionLocationFilters { get; set; }

        /// <summary>
        /// Uses the same ConnectingFrom values as connectingFrom and reads as Country (0) until a
        /// connection sets it.
        /// </summary>
        public static ConnectingFrom LastConnectionType { get; set; }

        public static List<LocationFilter> locationFilters { get; set; }

        public static List<LocationModel> LocationsRecent { get; set; }

        public static List<LocationModel> LocationsRecentCache { get; set; }

        public static string Password { get; set; }

        public static List<string> PendingToMarkFavorite { get; set; }

        public static ProfileReply Profile { get; set; }

        public static List<ProtocolModel> Protocols { get; set; }

        public static string protoselection { get; set; }

        public static int RandomBit { get; set; }

        public static List<ApplicationListModel> SelectedAppsForSplit { get; set; }

        /// <summary>
        /// Defaults to AddTag (0) until a screen assigns it.
        /// </summary>
        public static SelectedInterfaceScreen selectedInterfaceScreen { get; set; }

        public static string SelectedProtocol { get; set; }

        public static string ServerAddress { get; set; }

        public static string ServerIP { get; set; }

        public static bool ShowAppSurvey { get; set; }

        public static bool ShowCancelButton { get; set; }

        public static UpdateType UpdateType { get; set; }

        public static string Username { get; set; }

        public static List<ServerPreference> UserPreferenceServers { get; set; }

        public static string UserToken { get; set; }

        public static string UUID { get; set; }

        public static bool WireguardConsentFlag { get; set; }
    }
}
