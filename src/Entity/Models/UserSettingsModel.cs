using System;
using System.Collections.Generic;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Entity.Models
{
    /// <summary>
    /// The user's settings and stored login, kept as JSON by Common.SaveSettings and read back by
    /// Common.LoadUserSettings / ReadUserLoginDetail. The initial values are the defaults a new
    /// installation starts with and the ones Common.ClearPreference goes back to; properties
    /// missing from an older file keep them.
    /// </summary>
    public class UserSettingsModel
    {
        public bool AllServers { get; set; } = true;

        public bool AutoConnect { get; set; }

        public LocationModel AutoConnectSelectedLocation { get; set; }

        public string ConnectingFrom { get; set; }

        public bool IsAutomaticProtocol { get; set; } = true;

        public bool IsConnectToFallback { get; set; } = true;

        public int IsDoAchieved { get; set; }

        public bool IsDontShowMessageAgain { get; set; }

        public bool IsEnableNetworkAnalysis { get; set; }

        public bool IsFeedbackGiven { get; set; }

        public bool IsFriendReffered { get; set; }

        public bool IsIksEnable { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool IsRandomBitGenerated { get; set; }

        public bool IsSameExperienceCheckEnable { get; set; }

        public bool IsShowMinimizeToTrayNotification { get; set; } = true;

        public bool IsShowPingValues { get; set; } = true;

        public bool IsSplitEnable { get; set; }

        public bool KeepAtomServiceRunning { get; set; } = true;

        public string LastConnectedCustomShortcutName { get; set; }

        public string LastSortedOption { get; set; }

        /// <summary>
        /// The stored login reply. Its body.Secret is the VPN password of
        /// <see cref="LoginReplyUsername"/> only.
        /// </summary>
        public ProfileReply loginReply { get; set; }

        /// <summary>
        /// The VPN username that was selected when <see cref="loginReply"/> was stored.
        /// </summary>
        public string LoginReplyUsername { get; set; }

        public LoginType LoginType { get; set; }

        public int NumberOfSessions { get; set; }

        public bool ObfuscatedServer { get; set; }

        public bool P2PServer { get; set; }

        public double PreConnectionBaseSpeedOfUser { get; set; }

        public DateTime? PreConnectionSpeedMeasurementTime { get; set; }

        public bool QRServer { get; set; }

        public bool QuitAndDisconnect { get; set; }

        public int RandomBit { get; set; }

        public List<ApplicationListModel> SelectedApps { get; set; } = new List<ApplicationListModel>();

        public AutoConnectOptionModel SelectedAutoConnectOption { get; set; } = new AutoConnectOptionModel
        {
            Id = 1,
            DisplayName = AutoConnectOptionModel.RecommendedLocationLocalizedDisplayName,
            Name = PelvaTec.Service.Helper.Extensions.GetEnumDescription(AutoConnectOption.RecommendedLocation),
            OptionSlug = PelvaTec.Service.Helper.Extensions.GetEnumDescription(AutoConnectOption.RecommendedLocation),
            IsActive = true
        };

        /// <summary>
        /// The manual protocol. Automatic protocol is the default, and IKEv2 is what the settings
        /// screen shows for it.
        /// </summary>
        public ProtocolModel SelectedProtocol { get; set; } = new ProtocolModel { Name = "IKEv2", ProtocolSlug = "ikev2" };

        public bool ShowAlerts { get; set; } = true;

        public bool TorServer { get; set; }

        public List<ServerPreference> UserPreferenceServers { get; set; } = new List<ServerPreference>();

        public bool VirtualServer { get; set; }
    }
}
