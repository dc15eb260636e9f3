using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using NotificationCenter.Infrastructure.Handlers;
using PelvaTec.App.Models;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Infrastructure;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;

namespace PelvaTec.App
{
    public static class Common
    {
        public static string AccountExpiredMessage { get; set; }

        public static void AddConnectMenuItem(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void AddedRecentChannelToList(object p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void AddRecentCityToList(object p0, object p1, bool p2, bool p3)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void AddRecentCountryToList(object p0, object p1, bool p2, bool p3)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void AddRecentMenuItem(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool AppIsExiting { get; set; }

        public static string AppLanguage { get; set; }

        public static string ApplicationRootPath { get; set; }

        public static void ApplyColorCodeToChannels()
        {
            throw new NotImplementedException(); // GEN
        }

        public static AppSurveyReply AppSurvey { get; set; }

        public static object AuthorizeClientId { get; set; }

        public static object AuthorizeClientSecret { get; set; }

        public static BgVpnModel bgVpnModel { get; set; }

        public static IBrowserLauncher BrowserLauncher { get; set; }

        public static CachedFiles CachedFiles { get; set; }

        public static object ChannelUrlAfterConnection { get; set; }

        public static Task ClearPreference()
        {
            throw new NotImplementedException(); // GEN
        }

        public static DedicatedIPModel DedicatedIp { get; set; }

        public static ConcurrentQueue<string> DeepLinksQueue { get; set; }

        public static void DisableTrayItems()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void EnableTrayItems()
        {
            throw new NotImplementedException(); // GEN
        }

        public static string Environment { get; set; }

        public static object ErrorMessageForAPIFailure()
        {
            throw new NotImplementedException(); // GEN
        }

        public static event System.EventHandler eventHandler;

        public static string ExeName { get; set; }

        public static event System.EventHandler exitEventHandler;

        public static string GenerateFaqUrlAndAddParams(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static string GenerateLink(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static GeneralError GetGeneralError(int p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static string GetReferAFriendLink()
        {
            throw new NotImplementedException(); // GEN
        }

        public static string GetStringForActionEnum(PelvaTec.Entity.Enums.Action p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool HasCountriesLoaded { get; set; }

        public static bool HasSubscription { get; set; }

        public static void HideBuyPremium()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void InitializeTrayIcon()
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool IsDisabledUser { get; set; }

        public static bool IsElteNia { get; set; }

        public static bool IsExpiredUser { get; set; }

        public static bool IsFromLogout { get; set; }

        public static bool IsFromSignUp { get; set; }

        public static bool IsGigaNews { get; set; }

        public static bool IsInActiveUser { get; set; }

        public static bool IsInitiatedByUser { get; set; }

        public static bool IsPwmSubscribed { get; set; }

        public static bool IsRunDedicatedIpFlow { get; set; }

        public static bool IsSdkInitializationFailed { get; set; }

        public static bool IsShowInitializingSdkLoader { get; set; }

        public static bool IsUserLoggedOut { get; set; }

        public static bool KillMessageBoxIsBusy { get; set; }

        public static string LastSelectionOfAccount { get; set; }

        public static bool LoadFastestServer { get; set; }

        public static void LoadUserSettings()
        {
            throw new NotImplementedException(); // GEN
        }

        public static RatedType LocationRatedType { get; set; }

        public static ProfileReply loginReply { get; set; }

        public static LoginType LoginType { get; set; }

        public static List<LocationModel> lstFavoriteLocation { get; set; }

        public static Dictionary<string, object> MixPanelPropertiesDictionary { get; set; }

        public static IMixpanelService MixpanelService { get; set; }

        public static object MuteTracker { get; set; }

        public static void Notification(string p0, string p1)
        {
            throw new NotImplementedException(); // GEN
        }

        public static PelvaTec.App.Handlers.NotificationLifecycleHandler NotificationLifecycleHandler { get; set; }

        public static INotificationUIHandler NotificationUIHandler { get; set; }

        public static System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }

        public static event System.Windows.Forms.MouseEventHandler NotifyIcon_MouseDoubleClick;

        public static void OpenChannelUrlAfterConnected(object p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static P2pCountryRanking p2P_CountryRankings { get; set; }

        public static string ProductBuildVersion { get; set; }

        public static string ProductFileVersion { get; set; }

        public static string ProductVersion { get; set; }

        public static void PureLinkActionFailureMessagePopup()
        {
            throw new NotImplementedException(); // GEN
        }

        public static System.Windows.MessageBoxResult PureLinkActionSuccessMessagePopup()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task ReadBgVpnDetails()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task ReadFavoriteJson()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task ReadRecentJson()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task<bool> ReadUserLoginDetail(bool shouldCheckUserPresence)
        {
            throw new NotImplementedException(); // GEN
        }

        public static event System.EventHandler recentEventHandler1;

        public static event System.EventHandler recentEventHandler2;

        public static event System.EventHandler recentEventHandler3;

        public static bool RecentEventHandlersAdded { get; set; }

        public static object ReleaseType { get; set; }

        public static string ReleaseTypeCode { get; set; }

        public static bool ReloadLocations { get; set; }

        public static Task RemoveLoginResponse(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void RemoveMenuItem(string p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void RemoveRecentsFromTrayOnLogout()
        {
            throw new NotImplementedException(); // GEN
        }

        public static StringResources Resources { get; set; }

        public static void RunAtStartup(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void SaveRecentLocation()
        {
            throw new NotImplementedException(); // GEN
        }

        public static Task SaveSettings(bool changed = false, bool isRecentsUpdated = false, bool resetProtocol = false, bool saveSpeedTestResultSettings = false)
        {
            throw new NotImplementedException(); // GEN
        }

        public static VpnUsername SelectedVpnUsername { get; set; }

        public static string ServerIp { get; set; }

        public static void SetDefaultUserValues(VpnUsername p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void SetProtocolSupportedBitInRecentLocation()
        {
            throw new NotImplementedException(); // GEN
        }

        public static ISettingsProvider SettingsProvider { get; set; }

        public static int SettingsTabIndex { get; set; }

        public static bool ShouldStartCOC(string p0, ConnectingFrom p1, SelectedInterfaceScreen p2, ConnectedTo p3, IMixpanelService p4, ISentryService p5)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool ShouldStartCOC(string p0, ConnectingFrom p1, SelectedInterfaceScreen p2, ConnectedTo p3, IMixpanelService p4, ISentryService p5, bool p6)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void ShowAppFromTaskBar()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void ShowBuyPremium()
        {
            throw new NotImplementedException(); // GEN
        }

        public static void ShowToast(string p0, string p1)
        {
            throw new NotImplementedException(); // GEN
        }

        public static void ShowToastWithButton(string p0, string p1, string p2, string p3)
        {
            throw new NotImplementedException(); // GEN
        }

        public static bool SwitchAccountCancelled { get; set; }

        public static string UserEmail { get; set; }

        public static bool UserPressedLogout { get; set; }

        public static UserSettingsModel UserSettings { get; set; }

        public static OnErrorMessage UtcError { get; set; }

        public static bool ValidatePremium(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public static List<VpnUsername> VpnUsernames { get; set; }
    }
}
