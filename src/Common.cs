using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.Win32;
using Newtonsoft.Json;
using NotificationCenter.Infrastructure.Handlers;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using Forms = System.Windows.Forms;

namespace PelvaTec.App
{
    /// <summary>
    /// The program's shared state: the signed-in account and its flags, the user settings and
    /// their JSON files, the recent and favourite locations, the tray icon, and the helpers the
    /// screens share (links, error table, premium and connection-over-connection checks).
    /// </summary>
    public static class Common
    {
        #region Files

        private const string UserSettingsFileName = "usersettings.json";
        private const string BgVpnFileName = "bgvpn.json";
        private const string RecentsFilePrefix = "recents";
        private const string FavoritesFilePrefix = "favorites";

        /// <summary>
        /// Recent locations kept in the list and in the tray menu (one tray handler each).
        /// </summary>
        private const int MaxRecentLocations = 3;

        private static readonly object FileLock = new object();

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            Formatting = Formatting.Indented
        };

        private static string SettingsFile(string fileName)
        {
            return Path.Combine(PelvaTec.Infrastructure.SettingsLocation.Directory, fileName);
        }

        /// <summary>
        /// Recents and favourites belong to the selected VPN username, e.g. recents_jdoe.json.
        /// </summary>
        private static string UserFile(string prefix)
        {
            string user = SelectedVpnUsername?.username;
            if (string.IsNullOrWhiteSpace(user))
            {
                user = "default";
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                user = user.Replace(c, '_');
            }
            return SettingsFile(prefix + "_" + user.ToLowerInvariant() + ".json");
        }

        private static T ReadJson<T>(string path) where T : class
        {
            lock (FileLock)
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings);
            }
        }

        private static void WriteJson(string path, object value)
        {
            string json = JsonConvert.SerializeObject(value, JsonSettings);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json);
            }
        }

        private static void DeleteFile(string path)
        {
            lock (FileLock)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        }

        #endregion

        #region Application

        public static string AppLanguage { get; set; }

        public static bool AppIsExiting { get; set; }

        /// <summary>
        /// The folder the program runs from (data files such as countries_p2p_sorting.json).
        /// </summary>
        public static string ApplicationRootPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        public static IBrowserLauncher BrowserLauncher { get; set; }

        public static CachedFiles CachedFiles { get; set; } = new CachedFiles();

        public static ConcurrentQueue<string> DeepLinksQueue { get; set; } = new ConcurrentQueue<string>();

        public static string Environment { get; set; }

        /// <summary>
        /// The program's name as Windows knows it (the Run value and the URI scheme entry).
        /// </summary>
        public static string ExeName { get; set; } = typeof(Common).Assembly.GetName().Name;

        public static IMixpanelService MixpanelService { get; set; }

        public static bool MuteTracker { get; set; }

        public static Dictionary<string, object> MixPanelPropertiesDictionary { get; set; } = new Dictionary<string, object>();

        public static PelvaTec.App.Handlers.NotificationLifecycleHandler NotificationLifecycleHandler { get; set; }

        public static INotificationUIHandler NotificationUIHandler { get; set; }

        public static P2pCountryRanking p2P_CountryRankings { get; set; }

        public static string ProductBuildVersion { get; set; }

        public static string ProductFileVersion { get; set; }

        public static string ProductVersion { get; set; }

        public static string ReleaseType { get; set; }

        public static string ReleaseTypeCode { get; set; }

        /// <summary>
        /// Resource text by name. App replaces GetString at start-up; until then it reads the
        /// resources of the current culture.
        /// </summary>
        public static StringResources Resources { get; set; } = new StringResources
        {
            GetString = name => Properties.Resources.ResourceManager.GetString(name, Properties.Resources.Culture)
        };

        public static ISettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// The settings tab to open next; -1 for none.
        /// </summary>
        public static int SettingsTabIndex { get; set; } = -1;

        public static AppSurveyReply AppSurvey { get; set; }

        #endregion

        #region Account

        public static string AccountExpiredMessage { get; set; }

        public static string AuthorizeClientId { get; set; }

        public static string AuthorizeClientSecret { get; set; }

        public static bool HasSubscription { get; set; }

        public static bool IsDisabledUser { get; set; }

        public static bool IsExpiredUser { get; set; }

        public static bool IsFromLogout { get; set; }

        public static bool IsFromSignUp { get; set; }

        public static bool IsGigaNews { get; set; }

        /// <summary>
        /// Another name for <see cref="IsGigaNews"/>: the account was bought through the partner.
        /// </summary>
        public static bool IsElteNia
        {
            get { return IsGigaNews; }
            set { IsGigaNews = value; }
        }

        public static bool IsInActiveUser { get; set; }

        public static bool IsInitiatedByUser { get; set; }

        public static bool IsPwmSubscribed { get; set; }

        public static bool IsUserLoggedOut { get; set; }

        public static string LastSelectionOfAccount { get; set; }

        public static ProfileReply loginReply { get; set; }

        public static LoginType LoginType { get; set; }

        public static VpnUsername SelectedVpnUsername { get; set; }

        public static bool SwitchAccountCancelled { get; set; }

        public static string UserEmail { get; set; }

        public static bool UserPressedLogout { get; set; }

        public static List<VpnUsername> VpnUsernames { get; set; }

        #endregion

        #region Connection state

        public static BgVpnModel bgVpnModel { get; set; }

        public static string ChannelUrlAfterConnection { get; set; }

        public static DedicatedIPModel DedicatedIp { get; set; }

        public static bool HasCountriesLoaded { get; set; }

        public static bool IsRunDedicatedIpFlow { get; set; }

        public static bool IsSdkInitializationFailed { get; set; }

        public static bool IsShowInitializingSdkLoader { get; set; }

        public static bool KillMessageBoxIsBusy { get; set; }

        public static bool LoadFastestServer { get; set; }

        public static RatedType LocationRatedType { get; set; }

        public static List<LocationModel> lstFavoriteLocation { get; set; } = new List<LocationModel>();

        public static bool ReloadLocations { get; set; }

        public static string ServerIp { get; set; }

        public static OnErrorMessage UtcError { get; set; }

        #endregion

        #region User settings

        public static UserSettingsModel UserSettings { get; set; } = new UserSettingsModel();

        /// <summary>
        /// Reads the settings file into UserSettings (defaults when there is none or it cannot be
        /// read) and applies the connection options to AtomModel.
        /// </summary>
        public static void LoadUserSettings()
        {
            try
            {
                UserSettings = ReadJson<UserSettingsModel>(SettingsFile(UserSettingsFileName)) ?? UserSettings ?? new UserSettingsModel();
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                UserSettings = UserSettings ?? new UserSettingsModel();
            }
            FillMissingSettings(UserSettings);
            ApplySettingsToAtomModel();
        }

        /// <summary>
        /// Writes UserSettings. With changed false the login state goes with it: the current login
        /// reply, login type and the VPN username the reply's secret belongs to (after a logout,
        /// or with no reply, a logged-out state). isRecentsUpdated also writes the recent locations,
        /// saveSpeedTestResultSettings takes the last pre-connection speed test, and resetProtocol
        /// drops a manual protocol the VPN no longer offers in favour of automatic protocol.
        /// </summary>
        public static Task SaveSettings(bool changed = false, bool isRecentsUpdated = false, bool resetProtocol = false, bool saveSpeedTestResultSettings = false)
        {
            try
            {
                var settings = UserSettings ?? (UserSettings = new UserSettingsModel());
                if (!changed)
                {
                    var storedReply = IsUserLoggedOut ? null : loginReply;
                    settings.loginReply = storedReply;
                    settings.LoginType = LoginType;
                    settings.IsLoggedIn = storedReply != null;
                    settings.LoginReplyUsername = storedReply != null ? SelectedVpnUsername?.username : null;
                }
                if (saveSpeedTestResultSettings && SpeedMeasurementModel.PreConnectionBaseSpeedOfUser > 0)
                {
                    settings.PreConnectionBaseSpeedOfUser = SpeedMeasurementModel.PreConnectionBaseSpeedOfUser;
                    settings.PreConnectionSpeedMeasurementTime = SpeedMeasurementModel.PreConnectionSpeedMeasurementTime;
                }
                if (resetProtocol && !settings.IsAutomaticProtocol && AtomModel.Protocols?.Count > 0
                    && !AtomModel.Protocols.Any(x => string.Equals(x.ProtocolSlug, settings.SelectedProtocol?.ProtocolSlug, StringComparison.OrdinalIgnoreCase)))
                {
                    settings.IsAutomaticProtocol = true;
                }
                FillMissingSettings(settings);
                WriteJson(SettingsFile(UserSettingsFileName), settings);
                ApplySettingsToAtomModel();

                if (isRecentsUpdated)
                {
                    SaveRecentLocation();
                }
                SaveBgVpnDetails();
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reads the stored settings and login. With shouldCheckUserPresence false it answers
        /// whether a signed-in login is stored (and restores its login type); with true, whether
        /// any account was stored on this machine, signed in or not.
        /// </summary>
        public static Task<bool> ReadUserLoginDetail(bool shouldCheckUserPresence)
        {
            try
            {
                var stored = ReadJson<UserSettingsModel>(SettingsFile(UserSettingsFileName));
                if (stored == null)
                {
                    return Task.FromResult(false);
                }
                FillMissingSettings(stored);
                UserSettings = stored;
                ApplySettingsToAtomModel();

                if (shouldCheckUserPresence)
                {
                    return Task.FromResult(stored.loginReply?.body != null && (stored.loginReply.body.UserId != null || !string.IsNullOrEmpty(stored.loginReply.body.Email)));
                }

                bool isLoggedIn = stored.IsLoggedIn && stored.loginReply?.body != null;
                if (isLoggedIn)
                {
                    LoginType = stored.LoginType;
                }
                return Task.FromResult(isLoggedIn);
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Drops the stored login reply when it was stored for this VPN username, so its secret is
        /// not used for another account.
        /// </summary>
        public static Task RemoveLoginResponse(string username)
        {
            try
            {
                var settings = UserSettings;
                if (settings?.loginReply != null && !string.IsNullOrEmpty(username)
                    && string.Equals(settings.LoginReplyUsername, username, StringComparison.OrdinalIgnoreCase))
                {
                    settings.loginReply = null;
                    settings.LoginReplyUsername = null;
                    settings.IsLoggedIn = false;
                    WriteJson(SettingsFile(UserSettingsFileName), settings);
                }
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Resets the settings to their defaults and forgets the recent locations. The login, the
        /// drawn random bit and the session count are kept.
        /// </summary>
        public static Task ClearPreference()
        {
            var previous = UserSettings ?? new UserSettingsModel();
            UserSettings = new UserSettingsModel
            {
                loginReply = previous.loginReply,
                LoginReplyUsername = previous.LoginReplyUsername,
                LoginType = previous.LoginType,
                IsLoggedIn = previous.IsLoggedIn,
                RandomBit = previous.RandomBit,
                IsRandomBitGenerated = previous.IsRandomBitGenerated,
                NumberOfSessions = previous.NumberOfSessions,
                PreConnectionBaseSpeedOfUser = previous.PreConnectionBaseSpeedOfUser,
                PreConnectionSpeedMeasurementTime = previous.PreConnectionSpeedMeasurementTime
            };
            AtomModel.LocationsRecent = new List<LocationModel>();
            AtomModel.LocationsRecentCache = AtomModel.LocationsRecent;
            return SaveSettings(true, isRecentsUpdated: true);
        }

        /// <summary>
        /// The values a VPN username starts with: whether there is a subscription at all, the
        /// account status flags and expiry text from its status, the password manager add-on, and
        /// a stored login reply kept only when it was stored for this username.
        /// </summary>
        public static void SetDefaultUserValues(VpnUsername vpnUsername)
        {
            HasSubscription = vpnUsername != null && !string.IsNullOrEmpty(vpnUsername.username);

            string status = vpnUsername?.status ?? string.Empty;
            IsExpiredUser = IsStatus(status, UserStatusCode.EXPIRED);
            IsDisabledUser = IsStatus(status, UserStatusCode.DISABLED);
            IsInActiveUser = IsStatus(status, UserStatusCode.INACTIVE);
            AccountExpiredMessage = IsExpiredUser
                ? (!string.IsNullOrEmpty(vpnUsername?.expiry_reason) ? vpnUsername.expiry_reason : Properties.Resources.AccountExpiredMessage)
                : null;

            var body = loginReply?.body;
            IsGigaNews = string.Equals(body?.PaymentGateway?.Name, Properties.Resources.GigaNews, StringComparison.OrdinalIgnoreCase);
            IsPwmSubscribed = body?.ActiveAddons?.Any(x => x?.Slug != null && x.Slug.ToLowerInvariant().Contains(AddonType.purekeep.ToString())) ?? false;

            if (UserSettings?.loginReply != null && !string.Equals(UserSettings.LoginReplyUsername, vpnUsername?.username, StringComparison.OrdinalIgnoreCase))
            {
                UserSettings.loginReply = null;
                UserSettings.LoginReplyUsername = null;
            }
        }

        internal static bool IsStatus(string status, UserStatusCode code)
        {
            return string.Equals(status, code.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        private static void FillMissingSettings(UserSettingsModel settings)
        {
            var defaults = new UserSettingsModel();
            if (settings.SelectedProtocol == null || string.IsNullOrEmpty(settings.SelectedProtocol.Name))
            {
                settings.SelectedProtocol = AtomModel.Protocols?.FirstOrDefault(x => string.Equals(x?.ProtocolSlug, defaults.SelectedProtocol.ProtocolSlug, StringComparison.OrdinalIgnoreCase))
                    ?? defaults.SelectedProtocol;
            }
            if (settings.SelectedAutoConnectOption == null || string.IsNullOrEmpty(settings.SelectedAutoConnectOption.Name))
            {
                settings.SelectedAutoConnectOption = defaults.SelectedAutoConnectOption;
            }
            if (settings.SelectedApps == null)
            {
                settings.SelectedApps = defaults.SelectedApps;
            }
            if (settings.UserPreferenceServers == null)
            {
                settings.UserPreferenceServers = defaults.UserPreferenceServers;
            }
        }

        private static void ApplySettingsToAtomModel()
        {
            var settings = UserSettings;
            if (settings == null)
            {
                return;
            }
            AtomModel.IsIksEnable = settings.IsIksEnable;
            AtomModel.IsSplitEnable = settings.IsSplitEnable;
            AtomModel.IsEnableNetworkAnalysis = settings.IsEnableNetworkAnalysis;
            AtomModel.IsSameExperienceCheckEnable = settings.IsSameExperienceCheckEnable;
            AtomModel.SelectedAppsForSplit = settings.SelectedApps;
            AtomModel.SelectedProtocol = settings.IsAutomaticProtocol ? "automatic" : settings.SelectedProtocol?.ProtocolSlug;
            if (settings.IsRandomBitGenerated)
            {
                AtomModel.RandomBit = settings.RandomBit;
            }
        }

        #endregion

        #region Background VPN

        private static readonly object BgVpnLock = new object();
        private static bool _previousRunBgVpnRead;
        private static BgVpnModel _previousRunBgVpn;

        /// <summary>
        /// The connection record as the previous run of the program left it (read once, before
        /// this run writes its own).
        /// </summary>
        private static BgVpnModel TakePreviousRunBgVpn(bool consume)
        {
            lock (BgVpnLock)
            {
                if (!_previousRunBgVpnRead)
                {
                    _previousRunBgVpnRead = true;
                    try
                    {
                        _previousRunBgVpn = ReadJson<BgVpnModel>(SettingsFile(BgVpnFileName));
                    }
                    catch (Exception ex)
                    {
                        PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                    }
                }
                var record = _previousRunBgVpn;
                if (consume)
                {
                    _previousRunBgVpn = null;
                }
                return record;
            }
        }

        /// <summary>
        /// For a connection the VPN kept up while the program was closed: its protocol,
        /// obfuscation and connect time (UTC) as recorded when it came up. Without a record the
        /// connection is taken as it is now.
        /// </summary>
        public static Task ReadBgVpnDetails()
        {
            try
            {
                bgVpnModel = TakePreviousRunBgVpn(true) ?? CurrentBgVpn();
                WriteJson(SettingsFile(BgVpnFileName), bgVpnModel);
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The connection as it is now: protocol, obfuscation and the current time (UTC).
        /// </summary>
        private static BgVpnModel CurrentBgVpn()
        {
            return new BgVpnModel
            {
                ConnectedProtocol = AtomModel.DialedProtocolForConnectionDetails,
                Obfuscation = AtomModel.IsObfuscatedServer ? "Enabled" : "Disabled",
                ConnectedTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Records a connection when it is first seen up (protocol, obfuscation, time) and drops
        /// the record once it is seen down, so a later run can continue its timer.
        /// </summary>
        private static void SaveBgVpnDetails()
        {
            TakePreviousRunBgVpn(false);
            if (AtomModel.IsConnected && !AtomModel.IsConnecting)
            {
                if (bgVpnModel == null)
                {
                    bgVpnModel = CurrentBgVpn();
                    WriteJson(SettingsFile(BgVpnFileName), bgVpnModel);
                }
            }
            else if (!AtomModel.IsConnected && !AtomModel.IsConnecting && bgVpnModel != null)
            {
                bgVpnModel = null;
                DeleteFile(SettingsFile(BgVpnFileName));
            }
        }

        #endregion

        #region Recent and favourite locations

        /// <summary>
        /// Reads the selected VPN username's recent locations into AtomModel.LocationsRecent, and
        /// its favourites, which the sign-in reads with them.
        /// </summary>
        public static Task ReadRecentJson()
        {
            try
            {
                AtomModel.LocationsRecent = ReadJson<List<LocationModel>>(UserFile(RecentsFilePrefix)) ?? new List<LocationModel>();
                AtomModel.LocationsRecent.RemoveAll(x => x == null || string.IsNullOrEmpty(x.Name));
                AtomModel.LocationsRecentCache = AtomModel.LocationsRecent;
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                AtomModel.LocationsRecent = new List<LocationModel>();
            }
            return ReadFavoriteJson();
        }

        /// <summary>
        /// Writes AtomModel.LocationsRecent for the selected VPN username.
        /// </summary>
        public static void SaveRecentLocation()
        {
            try
            {
                WriteJson(UserFile(RecentsFilePrefix), AtomModel.LocationsRecent ?? new List<LocationModel>());
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        /// <summary>
        /// Reads the selected VPN username's favourite locations into lstFavoriteLocation.
        /// </summary>
        public static Task ReadFavoriteJson()
        {
            try
            {
                lstFavoriteLocation = ReadJson<List<LocationModel>>(UserFile(FavoritesFilePrefix)) ?? new List<LocationModel>();
                lstFavoriteLocation.RemoveAll(x => x == null || string.IsNullOrEmpty(x.Name));
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                lstFavoriteLocation = new List<LocationModel>();
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Writes lstFavoriteLocation for the selected VPN username.
        /// </summary>
        internal static void SaveFavoriteJson()
        {
            try
            {
                WriteJson(UserFile(FavoritesFilePrefix), lstFavoriteLocation ?? new List<LocationModel>());
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        /// <summary>
        /// Puts a connected country (its name) first in the recent locations, with the session's
        /// rating and the filters it was connected with.
        /// </summary>
        public static void AddRecentCountryToList(string name, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            var model = AtomModel.Countries?.FirstOrDefault(x => string.Equals(x?.Name, name, StringComparison.OrdinalIgnoreCase));
            var location = new LocationModel();
            model?.CopyProperties(location);
            location.Name = model?.Name ?? name;
            location.Country = model;
            location.CountrySlug = model?.CountrySlug ?? string.Empty;
            location.IsCity = false;
            location.IsChannel = false;
            AddRecent(location, nasIdentifier, gotThumbsUp, gotThumbsDown);
        }

        /// <summary>
        /// Puts a connected city first in the recent locations.
        /// </summary>
        public static void AddRecentCityToList(string name, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            var model = AtomModel.Cities?.FirstOrDefault(x => string.Equals(x?.Name, name, StringComparison.OrdinalIgnoreCase));
            var location = new LocationModel();
            model?.CopyProperties(location);
            location.Name = model?.Name ?? name;
            location.City = model;
            location.CountrySlug = model?.CountrySlug ?? string.Empty;
            location.IsCity = true;
            location.IsChannel = false;
            AddRecent(location, nasIdentifier, gotThumbsUp, gotThumbsDown);
        }

        /// <summary>
        /// Puts a connected streaming channel first in the recent locations.
        /// </summary>
        public static void AddedRecentChannelToList(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            var model = AtomModel.Channels?.FirstOrDefault(x => string.Equals(x?.Name, name, StringComparison.OrdinalIgnoreCase));
            var location = new LocationModel();
            model?.CopyProperties(location);
            location.Name = model?.Name ?? name;
            location.Channel = model;
            location.CountrySlug = string.Empty;
            location.IsCity = false;
            location.IsChannel = true;
            AddRecent(location, null, false, false);
        }

        /// <summary>
        /// The newest entry goes first and replaces an older entry of the same name and kind; the
        /// list keeps the newest three.
        /// </summary>
        private static void AddRecent(LocationModel location, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown)
        {
            if (!string.IsNullOrEmpty(nasIdentifier))
            {
                location.NasIdentifier = nasIdentifier;
            }
            location.GotThumbsUp = gotThumbsUp;
            location.GotThumbsDown = gotThumbsDown;
            location.DateCreated = DateTime.Now;
            location.ProtocolSupported = true;
            location.FromTrayIcon = false;
            var filters = AtomModel.LastConnectionLocationFilters;
            if (filters != null)
            {
                location.AddedWithObfFilter = filters.IsObfFilter;
                location.AddedWithQRFilter = filters.IsQRFilter;
                location.AddedWithP2pFilter = filters.IsP2PFilter;
            }
            location.IsFavorite = lstFavoriteLocation?.Any(x => x != null && string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase)) ?? false;

            var recents = (AtomModel.LocationsRecent ?? new List<LocationModel>())
                .Where(x => x != null && !(string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase) && x.IsCity == location.IsCity && x.IsChannel == location.IsChannel))
                .ToList();
            recents.Insert(0, location);
            AtomModel.LocationsRecent = recents.Take(MaxRecentLocations).ToList();
            AtomModel.LocationsRecentCache = AtomModel.LocationsRecent;
            AddRecentMenuItem(_trayItemsEnabled);
        }

        /// <summary>
        /// Marks each recent location as available or not with the protocol in use: channels are
        /// looked up by Id, countries and cities by name in the loaded lists.
        /// </summary>
        public static void SetProtocolSupportedBitInRecentLocation()
        {
            var recents = AtomModel.LocationsRecent;
            if (recents == null)
            {
                return;
            }
            foreach (var location in recents.Where(x => x != null))
            {
                if (location.IsChannel)
                {
                    location.ProtocolSupported = AtomModel.Channels?.Any(x => x != null && (Equals(x.Id, location.Id) || string.Equals(x.Name, location.Name, StringComparison.OrdinalIgnoreCase))) ?? false;
                }
                else if (location.IsCity)
                {
                    location.ProtocolSupported = AtomModel.Cities?.Any(x => string.Equals(x?.Name, location.Name, StringComparison.OrdinalIgnoreCase)) ?? false;
                }
                else
                {
                    location.ProtocolSupported = AtomModel.Countries?.Any(x => string.Equals(x?.Name, location.Name, StringComparison.OrdinalIgnoreCase)) ?? false;
                }
            }
        }

        #endregion

        #region Links

        /// <summary>
        /// Fills the placeholders of a link template: _user_email_ becomes the account e-mail;
        /// _username_, _uuid_ and _token_ become the query parameters username, uuid and token of
        /// the signed-in account (left out when unknown). For example
        /// "…/home?_username__uuid__token_" becomes "…/home?username=u&amp;uuid=i&amp;token=t".
        /// </summary>
        public static string GenerateLink(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template;
            }
            string link = template.Trim()
                .Replace("_user_email_", Uri.EscapeDataString(UserEmail ?? loginReply?.body?.Email ?? string.Empty))
                .Replace("_username_", QueryParameter("username", SelectedVpnUsername?.username))
                .Replace("_uuid_", QueryParameter("uuid", AtomModel.UUID))
                .Replace("_token_", QueryParameter("token", AtomModel.UserToken));

            link = link.Replace("?&", "?").Replace("&&", "&");
            return link.TrimEnd('?', '&');
        }

        private static string QueryParameter(string name, string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : "&" + name + "=" + Uri.EscapeDataString(value);
        }

        /// <summary>
        /// The FAQ address with the program's version, platform and campaign parameters and the
        /// interface language.
        /// </summary>
        public static string GenerateFaqUrlAndAddParams(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }
            string link = url.Trim().ToDefaultUrlValues();
            string language = PelvaTec.Service.Helper.Common.AppLanguageLocale;
            if (!string.IsNullOrEmpty(language))
            {
                link += "&lang=" + Uri.EscapeDataString(language);
            }
            return link;
        }

        /// <summary>
        /// The referral link from the profile; empty until the profile or the referral service
        /// has given one.
        /// </summary>
        public static string GetReferAFriendLink()
        {
            return AtomModel.Profile?.body?.ReferralLink ?? loginReply?.body?.ReferralLink ?? string.Empty;
        }

        /// <summary>
        /// Opens the streaming channel's page once its connection is up.
        /// </summary>
        public static void OpenChannelUrlAfterConnected(string channelUrl)
        {
            PelvaTec.App.Helper.BrowserHelper.OpenBrowser(string.Empty, channelUrl, false);
        }

        #endregion

        #region Errors

        /// <summary>
        /// The text of an action as the error banner carries it: the member name without the
        /// "Enum" suffix some names have (NavigateConnectEnum is "NavigateConnect").
        /// </summary>
        public static string GetStringForActionEnum(PelvaTec.Entity.Enums.Action action)
        {
            string name = action.ToString();
            return name.EndsWith("Enum", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Enum".Length) : name;
        }

        /// <summary>
        /// The connection error banner for a VPN error code: title, message, button, address and
        /// action. Unknown codes get the general failure text, which ends in a colon so the code
        /// is shown after it, and no action.
        /// </summary>
        public static GeneralError GetGeneralError(int code)
        {
            switch (code)
            {
                case 5001: // VPN credentials refused
                    return Error(code, Properties.Resources.InvalidCredentials, Properties.Resources.InvalidCredentialsDesc, Properties.Resources.Logout, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.Logout));
                case 5010: // location or server unreachable
                    return Error(code, Properties.Resources.TryAnotherLocation, Properties.Resources.TryAnotherLocationDesc, Properties.Resources.ChangeLocation, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.NavigateLocationEnum));
                case 5011: // protocol blocked on this network
                    return Error(code, Properties.Resources.EnableAutomaticProtocol, Properties.Resources.EnableAutomaticProtocolDesc, Properties.Resources.ChangeVPNProtocol, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.NavigateConnectEnum));
                case 5030: // VPN components missing or damaged
                    return Error(code, Properties.Resources.AtomDependenciesMissingTitle, Properties.Resources.AtomDependenciesMissingDesc, Properties.Resources.Restart, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.InstallPureApp));
                case 5040: // dedicated IP did not answer
                    return Error(code, Properties.Resources.UtcDedicatedTryAgainTitle, Properties.Resources.UtcDedicatedTryAgainDesc, Properties.Resources.TryAgain, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.SettingsLocation));
                case 5059: // account problem only support can solve
                    return Error(code, Properties.Resources.UtcDedicatedContactTitle, Properties.Resources.UtcDedicatedContactDesc5059, Properties.Resources.ContactSupport, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.SettingsLocation));
                default:
                    return Error(code, Properties.Resources.UnabletoConnectHeading, Properties.Resources.GeneralConnectionErrorMessage, string.Empty, string.Empty, GetStringForActionEnum(PelvaTec.Entity.Enums.Action.None));
            }
        }

        private static GeneralError Error(int code, string title, string message, string cta, string url, string action)
        {
            return new GeneralError { Code = code, Title = title, Message = message, Cta = cta, Url = url, Action = action };
        }

        /// <summary>
        /// The banner shown when a call to the account service fails; the failure is reported to
        /// analytics.
        /// </summary>
        public static OnErrorMessage ErrorMessageForAPIFailure()
        {
            try
            {
                MixpanelService?.SendAppApiFailure();
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
            return new OnErrorMessage
            {
                IsError = true,
                Heading = Properties.Resources.MessageBoxSorryCaption,
                Message = Properties.Resources.NetworkError,
                BackgroundColor = "#FFD5D5",
                ShowCloseButton = true,
                RetryAble = true
            };
        }

        #endregion

        #region Checks

        /// <summary>
        /// Premium gate. Something that needs premium (a locked location, a premium-only setting
        /// being turned on) passes only for a paid account; a free or unknown account gets the
        /// buy-premium screen and false. Anything that needs no premium passes.
        /// </summary>
        public static bool ValidatePremium(bool requiresPremium)
        {
            if (!requiresPremium)
            {
                return true;
            }
            bool isPaid = loginReply?.body != null && !loginReply.body.IsFreemium;
            if (isPaid)
            {
                return true;
            }
            ShowBuyPremium();
            return false;
        }

        /// <summary>
        /// Connection over connection: whether a new connection may replace the one that is up.
        /// While nothing is connected it may. A request for the location already connected is
        /// dropped unless it changes the protocol. With split tunnelling on it may not (the user
        /// is told to disconnect first).
        /// </summary>
        public static bool ShouldStartCOC(string locationName, ConnectingFrom connectingFrom, SelectedInterfaceScreen selectedInterfaceScreen, ConnectedTo connectedTo, IMixpanelService mixpanelService, ISentryService sentryService)
        {
            return ShouldStartCOC(locationName, connectingFrom, selectedInterfaceScreen, connectedTo, mixpanelService, sentryService, false);
        }

        /// <inheritdoc cref="ShouldStartCOC(string, ConnectingFrom, SelectedInterfaceScreen, ConnectedTo, IMixpanelService, ISentryService)"/>
        public static bool ShouldStartCOC(string locationName, ConnectingFrom connectingFrom, SelectedInterfaceScreen selectedInterfaceScreen, ConnectedTo connectedTo, IMixpanelService mixpanelService, ISentryService sentryService, bool isProtocolChange)
        {
            try
            {
                if (!AtomModel.IsConnected)
                {
                    return true;
                }
                if (!isProtocolChange && IsConnectedTo(locationName, connectingFrom))
                {
                    return false;
                }
                if (AtomModel.IsSplitEnable)
                {
                    try
                    {
                        ShowConnectionOverConnectionRefused();
                    }
                    catch (Exception ex)
                    {
                        sentryService?.LoggingException(ex);
                    }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                sentryService?.LoggingException(ex);
                return true;
            }
        }

        /// <summary>
        /// The status panel shows the city when connected to one, else the country (or the
        /// channel's name); a dedicated IP request matches a dedicated session.
        /// </summary>
        private static bool IsConnectedTo(string locationName, ConnectingFrom connectingFrom)
        {
            if (connectingFrom == ConnectingFrom.DedicatedIP || connectingFrom == ConnectingFrom.Dedicated)
            {
                return AtomModel.connectingFrom == ConnectingFrom.Dedicated || AtomModel.connectingFrom == ConnectingFrom.DedicatedIP;
            }
            if (string.IsNullOrWhiteSpace(locationName))
            {
                return false;
            }
            string connected = !string.IsNullOrEmpty(ConnectionStatus.City) ? ConnectionStatus.City : ConnectionStatus.Country;
            return string.Equals(connected?.Trim(), locationName.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowConnectionOverConnectionRefused()
        {
            PelvaTec.App.UserControls.MessageBoxExtended.Show(Properties.Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling, Properties.Resources.Connection, System.Windows.MessageBoxButton.OK, Properties.Resources.PelvaTecAlert);
        }

        /// <summary>
        /// Gives each streaming channel its colour code: the same colour for the same channel
        /// name on every load.
        /// </summary>
        public static void ApplyColorCodeToChannels()
        {
            string[] palette = { "#E53935", "#8E24AA", "#3949AB", "#039BE5", "#00897B", "#7CB342", "#FDD835", "#FB8C00", "#6D4C41", "#546E7A" };
            var channels = AtomModel.Channels;
            if (channels == null)
            {
                return;
            }
            foreach (var channel in channels.Where(x => x != null))
            {
                string key = (channel.Name ?? string.Empty).ToLowerInvariant();
                int hash = 0;
                foreach (char c in key)
                {
                    hash = unchecked(hash * 31 + c);
                }
                channel.Color = palette[(hash & int.MaxValue) % palette.Length];
            }
        }

        #endregion

        #region Premium screen and pop-ups

        /// <summary>
        /// Asks the dashboard to show its buy-premium screen.
        /// </summary>
        public static void ShowBuyPremium()
        {
            PublishSubscribePremium(true);
        }

        /// <summary>
        /// Asks the dashboard to hide its buy-premium screen.
        /// </summary>
        public static void HideBuyPremium()
        {
            PublishSubscribePremium(false);
        }

        private static void PublishSubscribePremium(bool show)
        {
            try
            {
                IoC.Get<IEventAggregator>().PublishOnUIThread(new OnShowSubscribePremium { ShowSubscribePremiumScreen = show });
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        /// <summary>
        /// Asks whether an app link may connect the VPN; Yes when the user agrees, else No.
        /// </summary>
        public static System.Windows.MessageBoxResult PureLinkActionSuccessMessagePopup()
        {
            ShowAppFromTaskBar();
            var result = PelvaTec.App.UserControls.MessageBoxExtended.Show(Properties.Resources.PureLinkActionConfirmMessage, Properties.Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.YesNo, Properties.Resources.PelvaTecAlert, false, Properties.Resources.Yes, Properties.Resources.No);
            return result == System.Windows.MessageBoxResult.Yes || result == System.Windows.MessageBoxResult.OK
                ? System.Windows.MessageBoxResult.Yes
                : System.Windows.MessageBoxResult.No;
        }

        /// <summary>
        /// Tells the user that an app link could not be carried out.
        /// </summary>
        public static void PureLinkActionFailureMessagePopup()
        {
            ShowAppFromTaskBar();
            PelvaTec.App.UserControls.MessageBoxExtended.Show(Properties.Resources.PureLinkActionInvalidMessage, Properties.Resources.MessageBoxSorryCaption, System.Windows.MessageBoxButton.OK, Properties.Resources.PelvaTecAlert, false, Properties.Resources.OK);
        }

        /// <summary>
        /// Brings the main window back from the tray or the task bar.
        /// </summary>
        public static void ShowAppFromTaskBar()
        {
            try
            {
                ShowMainWindow();
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMainWindow()
        {
            var application = System.Windows.Application.Current;
            if (application == null)
            {
                return;
            }
            application.Dispatcher.Invoke(() =>
            {
                var window = application.MainWindow;
                if (window == null)
                {
                    return;
                }
                if (!window.IsVisible)
                {
                    window.Show();
                }
                window.ShowInTaskbar = true;
                if (window.WindowState == System.Windows.WindowState.Minimized)
                {
                    window.WindowState = System.Windows.WindowState.Normal;
                }
                if (!window.IsActive)
                {
                    window.Activate();
                }
            });
        }

        /// <summary>
        /// Starts the program when the user signs in to Windows (HKCU Run entry), or stops doing so.
        /// </summary>
        public static void RunAtStartup(bool enable)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    if (enable)
                    {
                        key.SetValue(ExeName, "\"" + typeof(Common).Assembly.Location + "\"");
                    }
                    else if (key.GetValue(ExeName) != null)
                    {
                        key.DeleteValue(ExeName, false);
                    }
                }
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        #endregion

        #region Tray icon

        public static System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }

        /// <summary>Raised by the tray's Connect / Disconnect item.</summary>
        public static event System.EventHandler eventHandler;

        /// <summary>Raised by the tray's Exit item.</summary>
        public static event System.EventHandler exitEventHandler;

        /// <summary>Raised by the first, second and third recent location in the tray.</summary>
        public static event System.EventHandler recentEventHandler1;

        public static event System.EventHandler recentEventHandler2;

        public static event System.EventHandler recentEventHandler3;

        public static bool RecentEventHandlersAdded { get; set; }

        public static event System.Windows.Forms.MouseEventHandler NotifyIcon_MouseDoubleClick;

        private const string ConnectItemName = "connect";
        private const string ExitItemName = "exit";
        private const string RecentItemTag = "recent";

        private static readonly object TrayLock = new object();
        private static Forms.ContextMenu _trayMenu;
        private static bool _trayItemsEnabled = true;
        private static string _balloonArgument;

        /// <summary>
        /// The tray menu: recent locations, the Connect / Disconnect item, then Exit.
        /// </summary>
        private static Forms.ContextMenu TrayMenu
        {
            get
            {
                lock (TrayLock)
                {
                    if (_trayMenu == null)
                    {
                        _trayMenu = new Forms.ContextMenu();
                        var exit = new Forms.MenuItem(Properties.Resources.MessageBoxCaptionExitNotification) { Name = ExitItemName };
                        exit.Click += (sender, e) => exitEventHandler?.Invoke(sender, e);
                        _trayMenu.MenuItems.Add(exit);
                    }
                    return _trayMenu;
                }
            }
        }

        /// <summary>
        /// Puts the program's icon in the notification area with its menu. Double-click raises
        /// NotifyIcon_MouseDoubleClick; a click on a balloon activates the balloon's argument as a
        /// toast activation.
        /// </summary>
        public static void InitializeTrayIcon()
        {
            try
            {
                if (NotifyIcon != null)
                {
                    NotifyIcon.Dispose();
                }
                var icon = new Forms.NotifyIcon
                {
                    Text = ExeName,
                    ContextMenu = TrayMenu
                };
                try
                {
                    icon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(typeof(Common).Assembly.Location);
                }
                catch (Exception)
                {
                    icon.Icon = System.Drawing.SystemIcons.Application;
                }
                icon.MouseDoubleClick += (sender, e) => NotifyIcon_MouseDoubleClick?.Invoke(sender, e);
                icon.BalloonTipClicked += (sender, e) =>
                {
                    string argument = _balloonArgument;
                    _balloonArgument = null;
                    if (argument != null)
                    {
                        Microsoft.Toolkit.Uwp.Notifications.ToastNotificationManagerCompat.Activate(argument);
                    }
                };
                icon.BalloonTipClosed += (sender, e) => _balloonArgument = null;
                icon.Visible = true;
                NotifyIcon = icon;
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        /// <summary>
        /// Sets the tray's Connect / Disconnect item to this text (one such item at most).
        /// </summary>
        public static void AddConnectMenuItem(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var menu = TrayMenu;
            lock (TrayLock)
            {
                RemoveItems(menu, x => x.Name == ConnectItemName);
                var item = new Forms.MenuItem(text) { Name = ConnectItemName, Enabled = _trayItemsEnabled };
                item.Click += (sender, e) => eventHandler?.Invoke(sender, e);
                menu.MenuItems.Add(IndexOfExit(menu), item);
            }
        }

        /// <summary>
        /// Removes the tray items whose name or text is this (ignoring case); "connect" removes
        /// the Connect / Disconnect item whatever it reads.
        /// </summary>
        public static void RemoveMenuItem(string nameOrText)
        {
            if (string.IsNullOrEmpty(nameOrText))
            {
                return;
            }
            var menu = TrayMenu;
            lock (TrayLock)
            {
                RemoveItems(menu, x => x.Name != ExitItemName
                    && (string.Equals(x.Name, nameOrText, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Text, nameOrText, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Rebuilds the tray's recent locations (newest first, at most three) from
        /// AtomModel.LocationsRecent; each raises its recentEventHandler with the item as sender,
        /// whose Name is the location's name.
        /// </summary>
        public static void AddRecentMenuItem(bool enabled)
        {
            var menu = TrayMenu;
            lock (TrayLock)
            {
                RemoveItems(menu, x => Equals(x.Tag, RecentItemTag));
                var recents = (AtomModel.LocationsRecent ?? new List<LocationModel>())
                    .Where(x => x != null && !string.IsNullOrEmpty(x.Name))
                    .OrderByDescending(x => x.DateCreated)
                    .Take(MaxRecentLocations)
                    .ToList();
                for (int i = 0; i < recents.Count; i++)
                {
                    var item = new Forms.MenuItem(recents[i].Name) { Name = recents[i].Name, Tag = RecentItemTag, Enabled = enabled && _trayItemsEnabled };
                    int index = i;
                    item.Click += (sender, e) => RaiseRecent(index, sender, e);
                    menu.MenuItems.Add(i, item);
                }
                if (recents.Count > 0)
                {
                    menu.MenuItems.Add(recents.Count, new Forms.MenuItem("-") { Tag = RecentItemTag });
                }
            }
        }

        private static void RaiseRecent(int index, object sender, EventArgs e)
        {
            switch (index)
            {
                case 0:
                    recentEventHandler1?.Invoke(sender, e);
                    break;
                case 1:
                    recentEventHandler2?.Invoke(sender, e);
                    break;
                default:
                    recentEventHandler3?.Invoke(sender, e);
                    break;
            }
        }

        /// <summary>
        /// Takes the recent locations out of the tray.
        /// </summary>
        public static void RemoveRecentsFromTrayOnLogout()
        {
            var menu = TrayMenu;
            lock (TrayLock)
            {
                RemoveItems(menu, x => Equals(x.Tag, RecentItemTag));
            }
        }

        /// <summary>
        /// Makes every tray item but Exit clickable again.
        /// </summary>
        public static void EnableTrayItems()
        {
            SetTrayItemsEnabled(true);
        }

        /// <summary>
        /// Greys out every tray item but Exit (while an account switch or a troubleshoot runs).
        /// </summary>
        public static void DisableTrayItems()
        {
            SetTrayItemsEnabled(false);
        }

        private static void SetTrayItemsEnabled(bool enabled)
        {
            var menu = TrayMenu;
            lock (TrayLock)
            {
                _trayItemsEnabled = enabled;
                foreach (Forms.MenuItem item in menu.MenuItems)
                {
                    if (item.Name != ExitItemName && item.Text != "-")
                    {
                        item.Enabled = enabled;
                    }
                }
            }
        }

        private static void RemoveItems(Forms.ContextMenu menu, Func<Forms.MenuItem, bool> match)
        {
            var items = menu.MenuItems.Cast<Forms.MenuItem>().Where(match).ToList();
            foreach (var item in items)
            {
                menu.MenuItems.Remove(item);
                item.Dispose();
            }
        }

        private static int IndexOfExit(Forms.ContextMenu menu)
        {
            for (int i = 0; i < menu.MenuItems.Count; i++)
            {
                if (menu.MenuItems[i].Name == ExitItemName)
                {
                    return i;
                }
            }
            return menu.MenuItems.Count;
        }

        /// <summary>
        /// A connection notice (connected, disconnected) as a tray balloon.
        /// </summary>
        public static void Notification(string title, string message)
        {
            ShowBalloon(title, message, null);
        }

        /// <summary>
        /// A notice as a tray balloon.
        /// </summary>
        public static void ShowToast(string title, string message)
        {
            ShowBalloon(title, message, null);
        }

        /// <summary>
        /// A notice with one action as a tray balloon: the button text is shown under the message,
        /// and clicking the balloon activates the argument.
        /// </summary>
        public static void ShowToastWithButton(string title, string message, string buttonText, string argument)
        {
            string text = string.IsNullOrEmpty(buttonText) ? message : message + System.Environment.NewLine + buttonText;
            ShowBalloon(title, text, argument);
        }

        private static void ShowBalloon(string title, string message, string argument)
        {
            try
            {
                var icon = NotifyIcon;
                if (icon == null || string.IsNullOrEmpty(message))
                {
                    return;
                }
                _balloonArgument = argument;
                icon.ShowBalloonTip(5000, title ?? ExeName, message, Forms.ToolTipIcon.None);
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }

        #endregion
    }
}
