using System.Collections.Generic;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Entity.Models
{
    public class UserSettingsModel
    {
        public bool AllServers { get; set; }

        public bool AutoConnect { get; set; }

        public LocationModel AutoConnectSelectedLocation { get; set; }

        public string ConnectingFrom { get; set; }

        public bool IsAutomaticProtocol { get; set; }

        public bool IsConnectToFallback { get; set; }

        public int IsDoAchieved { get; set; }

        public bool IsDontShowMessageAgain { get; set; }

        public bool IsEnableNetworkAnalysis { get; set; }

        public bool IsFeedbackGiven { get; set; }

        public bool IsFriendReffered { get; set; }

        public bool IsIksEnable { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool IsRandomBitGenerated { get; set; }

        public bool IsSameExperienceCheckEnable { get; set; }

        public bool IsShowMinimizeToTrayNotification { get; set; }

        public bool IsShowPingValues { get; set; }

        public bool IsSplitEnable { get; set; }

        public bool KeepAtomServiceRunning { get; set; }

        public string LastConnectedCustomShortcutName { get; set; }

        public string LastSortedOption { get; set; }

        public ProfileReply loginReply { get; set; }

        public LoginType LoginType { get; set; }

        public int NumberOfSessions { get; set; }

        public bool ObfuscatedServer { get; set; }

        public bool P2PServer { get; set; }

        public double PreConnectionBaseSpeedOfUser { get; set; }

        public object PreConnectionSpeedMeasurementTime { get; set; }

        public bool QRServer { get; set; }

        public bool QuitAndDisconnect { get; set; }

        public int RandomBit { get; set; }

        public List<ApplicationListModel> SelectedApps { get; set; }

        public AutoConnectOptionModel SelectedAutoConnectOption { get; set; }

        public ProtocolModel SelectedProtocol { get; set; }

        public bool ShowAlerts { get; set; }

        public bool TorServer { get; set; }

        public List<ServerPreference> UserPreferenceServers { get; set; }

        public bool VirtualServer { get; set; }
    }
}
