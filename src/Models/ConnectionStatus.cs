/*
 * Holds the state of a VPN client's connection panel. Most of it lives in static properties, so
 * every instance and view binds to one shared set of values. Static setters store a backing field
 * and raise StaticPropertyChanged for that property and for each computed property read from it.
 * This is how WPF bindings to static properties refresh. Instance properties use Caliburn.Micro's
 * NotifyOfPropertyChange instead. CurrentStatus, IsConnected, IsConnecting and ConnectedTo drive
 * derived flags such as VpnState, ShowStatus and IsDisconnected. SetCountryCityFlag fills the
 * location panel from a StatusModel, ClearStatus empties it, and a one-second timer counts
 * connected time into Duration.
 */
namespace PelvaTec.App.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Linq.Expressions;
    using System.Windows.Controls;
    using System.Timers;

    using Caliburn.Micro;

    using PelvaTec.App.Extension;
    using PelvaTec.App.Interface;
    using PelvaTec.App.Properties;
    using PelvaTec.App.ViewModels.Base;
    using PelvaTec.Core.Base;
    using PelvaTec.Entity.Enums;
    using PelvaTec.Entity.Models;
    using PelvaTec.Entity.Models.DTO;
    using PelvaTec.Entity.Models.SQLite;
    using PelvaTec.Service.Contracts;
    using PelvaTec.App.UserControls;
    using PelvaTec.App.Views;
    using PelvaTec.App.StaticClasses;
    using System.Data;
    using PelvaTec.App.Helper;
    using Newtonsoft.Json;

    /// <summary>
    /// Defines status model
    /// </summary>
    public class ConnectionStatus : Screen
    {
        /// <summary>
        /// The maximum port forwarding attempts count
        /// </summary>
        protected const int _MAX_PF_ATTEMPTS_COUNT = 3;

        /// <summary>
        /// Gets or sets the duration timer: each second while connected it adds a second to the
        /// connected time and shows it in Duration.
        /// </summary>
        public static Timer DurationTimer { get; set; } = CreateDurationTimer();

        /// <summary>
        /// Builds the shared timer behind DurationTimer. It is returned without being started, and
        /// System.Timers.Timer repeats by default, so once started each one-second interval adds
        /// one second. Minutes, hours and days are all recomputed from the running ConnectedSeconds
        /// total by integer division on every tick, so the four counters always agree with each
        /// other.
        /// </summary>
        private static Timer CreateDurationTimer()
        {
            var timer = new Timer(1000);
            timer.Elapsed += (sender, e) =>
            {
                ConnectedSeconds++;
                ConnectedMinutes = ConnectedSeconds / 60;
                ConnectedHours = ConnectedSeconds / 3600;
                ConnectedDays = ConnectedSeconds / 86400;
                // Hours are not wrapped at 24, while minutes and seconds are taken modulo 60.
                // Example: 3725 seconds gives hours 1, minutes 62 % 60 = 2 and seconds 5, so
                // Duration becomes "01:02:05". Another example: 90000 seconds gives "25:00:00",
                // while ConnectedDays becomes 1 but is not part of the text.
                Duration = string.Format("{0:00}:{1:00}:{2:00}", ConnectedHours, ConnectedMinutes % 60, ConnectedSeconds % 60);
            };
            return timer;
        }

        #region Static Variables

        /// <summary>
        /// The current status
        /// </summary>
        private static string _currentStatus = Resources.ConnectionStatusDisconnected;

        /// <summary>
        /// The logger
        /// </summary>
        private static Core.Interfaces.ILogger _Logger;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        public static Core.Interfaces.ILogger Logger
        {
            get {
                // The logger is resolved from the Caliburn.Micro container on first read and
                // cached in the static field. Every later call on any instance reuses that one
                // logger, so the container has to be set up before anything logs through this
                // class.
                if (_Logger == null)
                {
                    _Logger = Caliburn.Micro.IoC.Get<Core.Interfaces.ILogger>();
                }
                return _Logger;

            }

        }

        /// <summary>
        /// The m_ is connected
        /// </summary>
        private static bool _isConnected = false;

        /// <summary>
        /// The m_ enable fastest server
        /// </summary>
        private static bool _enableFastestServer = true;

        /// <summary>
        /// The m_ show fetching message
        /// </summary>
        private static bool _showFetchingMessage = false;

        /// <summary>
        /// The m_ is connecting
        /// </summary>
        private static bool _isConnecting = false;

        /// <summary>
        /// The m_ is Session Rate
        /// </summary>
        private static bool _isSessionRate = false;

        /// <summary>
        /// The Do Achieved
        /// </summary>
        private static int _doAchieved = Common.UserSettings.IsDoAchieved;

        /// <summary>
        /// The Is Feedback Given
        /// </summary>
        private static bool _isFeedbackGiven = Common.UserSettings.IsFeedbackGiven;

        /// <summary>
        /// The Is Friend Refearred
        /// </summary>
        private static bool _isFriendReffered = Common.UserSettings.IsFriendReffered;

        /// <summary>
        /// The m_ flyout is open
        /// </summary>
        private static bool _flyoutIsOpen = false;

        /// <summary>
        /// The m_ feedback flyout is open
        /// </summary>
        private static bool _feedbackflyoutIsOpen = true;

        /// <summary>
        /// The m_ is display status message
        /// </summary>
        private static bool _isDisplayStatusMessage = false;

        /// <summary>
        /// The m_ is fastest server available
        /// </summary>
        private static bool _isFastestServerAvailable = false;

        /// <summary>
        /// Backing fields for the static panel properties below, shared by all instances. Code
        /// should write through the properties: assigning a field directly skips the
        /// StaticPropertyChanged events, and bound views would keep showing the old value.
        /// </summary>
        private static string _country;
        private static bool _IsNotCity;
        private static bool _IsFavorite;
        private static bool _IsDedicated;
        private static string _city;
        private static string _displaycity;
        private static string _heading;
        private static string _ip;
        private static double _bytesReceived;
        private static double _bytesSent;
        private static string _MeasureUnitRcv;
        private static string _MeasureUnitSent;
        private static bool _atomstatus;
        private static string _flag;
        private static int _flagBorder;
        private static string _title;
        private static string _color;
        private static string _duration;
        private static string _noInternetMessage;
        private static ConnectedTo _connectedTo;
        private static LocationModel _recentlyConnected;
        private static string _selectedProtocol;
        private static string _obfuscation;
        private static string _iksEnabled;
        private static string _isQuantumResistantServer;
        private static string _ratingText;
        private static string _splitEnabled;
        private static string _statusMessage;
        private static bool _isDisplayStatusLoader;

        /// <summary>
        /// Whether the ports and speed measurement loaders are displayed
        /// </summary>
        private bool _IsDisplayPortsLoader = true;
        /// <summary>
        /// Unlike the fields above, the two loader flags belong to each instance. Both start true,
        /// so the ports loader and the speed loader show until a caller turns them off.
        /// </summary>
        private bool _IsDisplaySpeedMeasurmentLoader = true;

        #endregion Static Variables

        /// <summary>
        /// The mixpanel service
        /// </summary>
        private IMixpanelService _mixpanelService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionStatus"/> class
        /// </summary>
        public ConnectionStatus()
        {
            // Resolved once per instance. The service is used only by
            // ShowAccountWithNoSubscriptionMessage to send the purchase-popup events.
            this._mixpanelService = Caliburn.Micro.IoC.Get<IMixpanelService>();
        }

        /// <summary>
        /// Handles static property changed event.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Changes significant static property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            // The sender is null because the event belongs to the type, not to an instance. WPF
            // looks for a static event with exactly this name and signature when it binds to
            // static properties. With no subscriber, raising the event does nothing.
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Gets or sets current status
        /// </summary>
        public static string CurrentStatus
        {
            get => _currentStatus;
            set
            {
                // The value is stored before the branches run. That way the getters reached
                // through the notifications below, such as DisplayStatus, IsDisplayStatusMessage
                // and IsDisplayStatusLoader, already read the new status.
                _currentStatus = value;

                #region VpnState

                // The branches compare against the localized resource texts. Any value that
                // matches none of the three, including the disconnected text, falls into the last
                // branch. While connecting, the message and loader getters return false no matter
                // what the fields hold. Clearing the fields here keeps both hidden even after the
                // status moves on.
                if (value == Resources.ConnectionStatusConnecting) {
                    IsDisplayStatusMessage = false;
                    IsDisplayStatusLoader = false;
                    EnableFastestServer = true;
                    ShowFetchingMessage = false;
                    NotifyStaticPropertyChanged(nameof(ShowFetchingMessage));
                    NotifyStaticPropertyChanged(nameof(EnableFastestServer));
                }
                else if (value == Resources.ConnectionStatusDisconnecting) {
                    // Disconnecting shows the status message, its loader and the fetching message
                    // together, and the fastest-server choice is turned back on.
                    IsDisplayStatusMessage = true;
                    IsDisplayStatusLoader = true;
                    ShowFetchingMessage = true;
                    NotifyStaticPropertyChanged(nameof(ShowFetchingMessage));
                    EnableFastestServer = true;
                    NotifyStaticPropertyChanged(nameof(EnableFastestServer));
                }
                else if (value == Resources.ConnectionStatusConnected) {
                    // On connect, the recently-connected name and its visibility are read again so
                    // the panel picks up the server just used. The fastest-server choice is turned
                    // off while connected.
                    NotifyStaticPropertyChanged(nameof(RecentlyConnectedName));
                    NotifyStaticPropertyChanged(nameof(ShowRecentlyConnected));
                    EnableFastestServer = false;
                    NotifyStaticPropertyChanged(nameof(EnableFastestServer));
                }
                else 
                {
                    EnableFastestServer = true;
                    NotifyStaticPropertyChanged(nameof(EnableFastestServer));
                    ShowFetchingMessage = false;
                    NotifyStaticPropertyChanged(nameof(ShowFetchingMessage));
                }
                // Rebind the UI to ensure consistency
                NotifyStaticPropertyChanged(nameof(IsDisplayStatusMessage));
                NotifyStaticPropertyChanged(nameof(IsDisplayStatusLoader));
                // These are the computed properties that read CurrentStatus or one of the flags
                // changed above. A new property that depends on them must be added to this list,
                // or its bindings will not refresh when the status changes.
                NotifyStaticPropertyChanged(nameof(CurrentStatus));
                NotifyStaticPropertyChanged(nameof(DisplayStatus));
                NotifyStaticPropertyChanged(nameof(IsDisconnected));
                NotifyStaticPropertyChanged(nameof(ShowConnection));
                NotifyStaticPropertyChanged(nameof(IsConnecting));
                NotifyStaticPropertyChanged(nameof(IsConnected));
                NotifyStaticPropertyChanged(nameof(HideConnection));
                NotifyStaticPropertyChanged(nameof(IsFastestServerAvailable));
                NotifyStaticPropertyChanged(nameof(HideFavoriteButton));
                NotifyStaticPropertyChanged(nameof(IsDisplayRecommendedLabel));
                NotifyStaticPropertyChanged(nameof(ShowReferalText));

                #endregion
            }
        }

        /// <summary>
        /// The automation id
        /// </summary>
        private string _AutomationId;

        /// <summary>
        /// Gets or sets the Automation Id.
        /// </summary>
        public string AutomationId
        {
            get => _AutomationId;
            set => _AutomationId = value;
        }

        /// <summary>
        /// Connection Status Display Status
        /// </summary>
        public static string DisplayStatus
        {
            get
            {
                // This check uses the literal English words, not the resource texts the setter
                // compares against. Example: "Connecting" becomes "Connecting...", and any other
                // value is returned unchanged.
                if (CurrentStatus == "Connecting" || CurrentStatus == "Disconnecting")
                {
                    return CurrentStatus + "...";
                }
                else
                {
                    return CurrentStatus;
                }
            }
        }

        /// <summary>
        /// Gets or sets connected seconds
        /// </summary>
        public static int ConnectedSeconds { get; set; }

        /// <summary>
        /// Gets or sets connected minutes
        /// </summary>
        public static int ConnectedMinutes { get; set; }

        /// <summary>
        /// Gets or sets connected hours
        /// </summary>
        public static int ConnectedHours { get; set; }

        /// <summary>
        /// Gets or sets connected Days
        /// </summary>
        public static int ConnectedDays { get; set; }

        #region Connection Related Properties

        /// <summary>
        /// Gets or sets a value indicating whether is connected
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                // True only when the stored flag is set and ConnectedTo is Quick, Location or
                // Recent. With any other ConnectedTo value the connection reads as not connected
                // here, and IsDisconnected then reports true.
                return _isConnected && ShowConnection;
            }
            set
            {
                _isConnected = value;
                // The value is also written to the application settings and saved at once. A
                // failing Save is swallowed, so the setter always goes on to raise its
                // notifications.
                Properties.Settings.Default.IsConnected = value;
                // The speed-test ring is shown during a connection only when the value is true and
                // network analysis is enabled. Setting false always hides it.
                if (value && AtomModel.IsEnableNetworkAnalysis)
                {
                    ShowSpeedTestProgressRingDuringConnection = true;
                }
                else
                {
                    ShowSpeedTestProgressRingDuringConnection = false;
                }
                try
                {
                    Properties.Settings.Default.Save();
                }
                catch (Exception)
                {}

                // Raises events for every property that reads IsConnected, including the
                // session-rating flags, VpnState and HeadingServer, so their bindings re-evaluate
                // together.
                NotifyStaticPropertyChanged("IsConnected");
                NotifyStaticPropertyChanged("ShowSessionRating");
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
                NotifyStaticPropertyChanged("ShowSessionRatingBox");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");
                NotifyStaticPropertyChanged("IsShowChangeServer");
                NotifyStaticPropertyChanged("VpnState");
                NotifyStaticPropertyChanged("HeadingServer");
            }
        }

        /// <summary>
        /// Connection Status 
        /// </summary>
        public static string VpnState => (IsConnected ? ConnectionState.Connected : IsConnecting ? ConnectionState.Connecting : ConnectionState.Disconnected).ToString();

        /// <summary>
        /// Indicates whether connection button is enabled or not.
        /// </summary>
        public static bool IsConnectButtonEnabled => !IsConnecting;

        /// <summary>
        /// Gets or sets a value indicating whether fastest server is enabled or not
        /// </summary>
        public static bool EnableFastestServer
        {
            // A plain flag. CurrentStatus sets it true in every state except Connected.
            get => _enableFastestServer;
            set
            {
                _enableFastestServer = value;
                NotifyStaticPropertyChanged("EnableFastestServer");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fetching message is shown or not
        /// </summary>
        public static bool ShowFetchingMessage
        {
            // A plain flag. CurrentStatus shows it only while disconnecting, and
            // SetCountryCityFlag shows it while waiting for the location.
            get => _showFetchingMessage;
            set
            {
                _showFetchingMessage = value;
                NotifyStaticPropertyChanged("ShowFetchingMessage");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is connecting
        /// </summary>
        public static bool IsConnecting
        {
            get
            {
                // Gated by ShowConnection in the same way as IsConnected. A stored true is ignored
                // unless ConnectedTo is Quick, Location or Recent.
                return _isConnecting && ShowConnection;
            }
            set
            {
                _isConnecting = value;
                NotifyStaticPropertyChanged("IsConnecting");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");
                NotifyStaticPropertyChanged("VpnState");
                // IsConnectButtonEnabled is simply the negation of IsConnecting, so only this
                // setter needs to notify it.
                NotifyStaticPropertyChanged("IsConnectButtonEnabled");
                NotifyStaticPropertyChanged("HeadingServer");
            }
        }

        /// <summary>
        /// Gets a value indicating whether is disconnected
        /// </summary>
        public static bool IsDisconnected
        {
            // True when neither derived flag is set. Because both are gated by ShowConnection, any
            // ConnectedTo value outside the three shown kinds makes this true.
            get => !IsConnected && !IsConnecting;
        }

        /// <summary>
        /// Gets a value indicating whether to show status
        /// </summary>
        public static bool ShowStatus
        {
            // The status area is shown while a connection is being made or has been made.
            get => IsConnecting || IsConnected;
        }

        /// <summary>
        /// Gets a value indicating whether to show referal text
        /// </summary>
        public static bool ShowReferalText
        {
            get
            {
                // This works out to !IsConnecting. When not connecting, IsDisconnected equals
                // !IsConnected, so one of the first two terms is always true. While connecting,
                // the last term fails.
                if ((IsDisconnected || IsConnected) && !IsConnecting)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the Heading Server.
        /// </summary>
        public static string HeadingServer
        {
            get
            {
                // Uses the selected-server heading only while connecting. It uses the
                // fastest-server heading otherwise, including when connected.
                return IsConnecting ? Resources.HeadingSelectedServer : Resources.HeadingFastestServer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show change server or not.
        /// </summary>
        public static bool IsShowChangeServer
        {
            get
            {
                // Hidden for connections started from the recent list and for WireGuard in any
                // letter case. A null protocol counts as not WireGuard, so it does not hide the
                // option on its own.
                return IsConnected && AtomModel.connectingFrom != ConnectingFrom.Recent && AtomModel.SelectedProtocol?.ToLower() != "wireguard";
            }
        }

        #endregion Connection Related Properties

        #region Status Panel Properties

        public static string Country
        {
            get
            {
                return _country;
            }
            set
            {
                // P2P is computed from Country, so its binding must be refreshed whenever Country
                // changes.
                _country = value;
                NotifyStaticPropertyChanged("Country");
                NotifyStaticPropertyChanged("P2P");
            }
        }

        public static bool IsNotCity
        {
            get
            {
                return _IsNotCity;
            }
            set
            {
                _IsNotCity = value;
                NotifyStaticPropertyChanged("IsNotCity");
            }
        }

        public static bool IsFavorite
        {
            get
            {
                return _IsFavorite;
            }
            set
            {
                _IsFavorite = value;
                NotifyStaticPropertyChanged("IsFavorite");
            }
        }

        public static bool IsDedicated
        {
            get => _IsDedicated;
            set
            {
                _IsDedicated = value;
                NotifyStaticPropertyChanged("IsDedicated");
                NotifyStaticPropertyChanged("IPType");
                NotifyStaticPropertyChanged("IsIPTypeClickable");
            }
        }

        public static string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                NotifyStaticPropertyChanged("City");
            }
        }

        public static string DisplayCity
        {
            get
            {
                return _displaycity;
            }
            set
            {
                _displaycity = value;
                NotifyStaticPropertyChanged("DisplayCity");
            }
        }

        public static string Heading
        {
            get
            {
                return _heading;
            }
            set
            {
                _heading = value;
                NotifyStaticPropertyChanged("Heading");
            }
        }

        public static string P2P
        {
            get
            {
                var isP2P = false;
                // Matching is by country name, ignoring case, because both sides are lowercased.
                // An empty Country, a name not in the list, or IsP2P false all give "Disabled".
                // The result is display text, not a bool.
                if (!string.IsNullOrEmpty(Country))
                {
                    if (AtomModel.Countries.Any(x => x.Name.ToLower() == Country.ToLower()))
                    {
                        isP2P = AtomModel.Countries?.FirstOrDefault(x => x.Name.ToLower() == Country.ToLower())?.IsP2P ?? false;
                    }
                }
                return isP2P ? "Enabled" : "Disabled";
            }
        }

        public static string Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                // Null is stored as an empty string, so bindings and code that reads Ip get ""
                // rather than null.
                _ip = value ?? string.Empty;
                NotifyStaticPropertyChanged("Ip");
            }
        }

        public static double BytesReceived
        {
            get
            {
                return _bytesReceived;
            }
            set
            {
                _bytesReceived = value;
                NotifyStaticPropertyChanged("BytesReceived");
            }
        }

        public static double BytesSent
        {
            get
            {
                return _bytesSent;
            }
            set
            {
                _bytesSent = value;
                NotifyStaticPropertyChanged("BytesSent");
            }
        }

        public static string MeasureUnitRcv
        {
            get
            {
                return _MeasureUnitRcv;
            }
            set
            {
                _MeasureUnitRcv = value;
                NotifyStaticPropertyChanged("MeasureUnitRcv");
            }
        }

        public static string MeasureUnitSent
        {
            get
            {
                return _MeasureUnitSent;
            }
            set
            {
                _MeasureUnitSent = value;
                NotifyStaticPropertyChanged("MeasureUnitSent");
            }
        }

        public static bool Atomstatus
        {
            get
            {
                return _atomstatus;
            }
            set
            {
                _atomstatus = value;
                NotifyStaticPropertyChanged("Atomstatus");
                // The cancel tool tip is derived from Atomstatus, so it is refreshed here.
                NotifyStaticPropertyChanged("CancelButtonToolTip");
            }
        }

        public static string CancelButtonToolTip
        {
            get
            {
                // Atomstatus is copied from AtomModel.ShowCancelButton in SetCountryCityFlag, so
                // this text follows whether cancelling is offered.
                if (Atomstatus)
                    return Resources.CancelConnection;
                else
                    return Resources.CannotCancelConnection;

            }
        }
        public static string Flag
        {
            get
            {
                return _flag;
            }
            set
            {
                _flag = value;
                NotifyStaticPropertyChanged("Flag");
            }
        }

        public static int FlagBorder
        {
            get
            {
                return _flagBorder;
            }
            set
            {
                _flagBorder = value;
                NotifyStaticPropertyChanged("FlagBorder");
            }
        }

        /// <summary>
        /// Gets or sets title
        /// </summary>
        public static string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyStaticPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets Color
        /// </summary>
        public static string Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                NotifyStaticPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Gets or sets show channel
        /// </summary>
        public static bool _isChannel;

        /// <summary>
        /// Gets or sets isChannel
        /// </summary>
        public static bool IsChannel
        {
            get
            {
                return _isChannel;
            }
            set
            {
                // True is stored only while IsDisplayLocation holds, which means no status message
                // is showing. If a message is showing, the field becomes false and is not
                // re-evaluated when the message later hides, so callers must set this after
                // clearing the message.
                _isChannel = value && IsDisplayLocation;
                NotifyStaticPropertyChanged("IsChannel");
            }
        }

        public static string Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                NotifyStaticPropertyChanged("Duration");
            }
        }

        public static string NoInternetMessage
        {
            get
            {
                return _noInternetMessage;
            }
            set
            {
                _noInternetMessage = value;
                NotifyStaticPropertyChanged("NoInternetMessage");
            }
        }

        public static ConnectedTo ConnectedTo
        {
            get
            {
                return _connectedTo;
            }
            set
            {
                // ConnectedTo gates IsConnected and IsConnecting through ShowConnection, so every
                // flag derived from them is notified here too.
                _connectedTo = value;
                NotifyStaticPropertyChanged("ConnectedTo");
                NotifyStaticPropertyChanged("IsDisconnected");
                NotifyStaticPropertyChanged("IsConnected");
                NotifyStaticPropertyChanged("IsConnecting");
                NotifyStaticPropertyChanged("ShowStatus");
                NotifyStaticPropertyChanged("ShowConnection");
                NotifyStaticPropertyChanged("HideConnection");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
                NotifyStaticPropertyChanged("ShowReferalText");
            }
        }

        public static bool ShowConnection
        {
            get
            {
                // Only these three kinds of connection count as shown. Any other ConnectedTo value
                // makes IsConnected and IsConnecting read false.
                return ConnectedTo == ConnectedTo.Quick || ConnectedTo == ConnectedTo.Location || ConnectedTo == ConnectedTo.Recent;
            }
        }

        public static bool HideConnection
        {
            get
            {
                return !ShowConnection;
            }
        }

        public static LocationModel RecentlyConnected
        {
            get
            {
                return _recentlyConnected;
            }
            set
            {
                // The name, both visibility flags and the protocol-support flag are all read from
                // RecentlyConnected, so they are refreshed with it.
                _recentlyConnected = value;
                NotifyStaticPropertyChanged("RecentlyConnected");
                NotifyStaticPropertyChanged("RecentlyConnectedName");
                NotifyStaticPropertyChanged("ShowRecentlyConnected");
                NotifyStaticPropertyChanged("ShowFastConnection");
                NotifyStaticPropertyChanged("RecentlyConnectedSupportedStatus");
            }
        }


        public static string LastConnected
        {
            get;
            set;
        }

        public static string ConnectedCountry
        {
            get;
            set;
        }
        public static string RecentlyConnectedName
        {
            get
            {
                // The name is filled in lazily and only while ConnectedCountry is empty, and only
                // when the recent name differs from LastConnected. Example: ConnectedCountry
                // empty, RecentlyConnected.Name "A", LastConnected "B" stores and returns "A". If
                // both were "A", the empty value is returned. Once stored, the value stays until
                // some code assigns ConnectedCountry again, even if RecentlyConnected changes.
                if (string.IsNullOrEmpty(ConnectedCountry))
                {
                    if (RecentlyConnected != null)
                    {
                        if (RecentlyConnected?.Name != LastConnected)
                        {
                            ConnectedCountry = RecentlyConnected?.Name;
                        }
                    }
                }

                return ConnectedCountry;
            }
        }

        public static bool? RecentlyConnectedSupportedStatus
        {
            get
            {
                // Null when nothing was recently connected, which is why the type is nullable.
                return RecentlyConnected?.ProtocolSupported;
            }
        }

        public static Visibility ShowRecentlyConnected
        {
            get
            {
                // The whitespace test alone decides, since it also covers null and empty. Hidden,
                // rather than Collapsed, keeps the element's layout space.
                if (!string.IsNullOrEmpty(RecentlyConnectedName) && !string.IsNullOrWhiteSpace(RecentlyConnectedName))
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        public static Visibility ShowFastConnection
        {
            get
            {
                // The exact mirror of ShowRecentlyConnected: the fast-connection entry shows only
                // when there is no usable recent name.
                if (!string.IsNullOrEmpty(RecentlyConnectedName) && !string.IsNullOrWhiteSpace(RecentlyConnectedName))
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public static bool IsSessionRate
        {
            get
            {
                return _isSessionRate;
            }
            set
            {
                // Setting a rating changes which rating element is visible, so both derived flags
                // are refreshed.
                _isSessionRate = value;
                NotifyStaticPropertyChanged("IsSessionRate");
                NotifyStaticPropertyChanged("ShowSessionRating");
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
            }
        }

        public static bool ShowSessionRating
        {
            get
            {
                // Same expression as ShowSessionRatingBox: shown while connected and not yet
                // rated.
                return !IsSessionRate && IsConnected;
            }
        }

        private static bool _showSessionRatingSubmittedTimerStarted = false;
        public static bool ShowSessionRatingSubmittedTimerStarted
        {
            get
            {
                return _showSessionRatingSubmittedTimerStarted;
            }
            set
            {
                // Turning the timer flag off also refreshes the rating box, so the box can
                // reappear once the submitted notice goes away.
                _showSessionRatingSubmittedTimerStarted = value;
                NotifyStaticPropertyChanged("ShowSessionRatingSubmitted");
                if (value == false)
                {
                    NotifyStaticPropertyChanged("ShowSessionRatingBox");
                }
            }
        }

        public static bool ShowSessionRatingSubmitted
        {
            get
            {
                // The submitted notice needs all three: a rating given, an active connection and
                // the timer flag set.
                return IsSessionRate && IsConnected && ShowSessionRatingSubmittedTimerStarted;
            }
        }
        public static bool ShowSessionRatingBox
        {
            get
            {
                return !IsSessionRate && IsConnected;
            }
        }

        public static string SelectedProtocol
        {
            get
            {
                return _selectedProtocol;
            }
            set
            {
                // The caption, IsTCPUDP and FlyoutHeight are all computed from the protocol, so
                // they are refreshed with it.
                _selectedProtocol = value;
                NotifyStaticPropertyChanged("SelectedProtocol");
                NotifyStaticPropertyChanged("SelectedProtocolCaption");
                NotifyStaticPropertyChanged("IsTCPUDP");
                NotifyStaticPropertyChanged("FlyoutHeight");
            }
        }

        public static bool IsTCPUDP
        {
            get
            {
                // The comparison ignores case and matches only the exact names "tcp" and "udp".
                // ClearStatus sets the protocol to empty, which gives false.
                return SelectedProtocol.ToLower().Equals("tcp") || SelectedProtocol.ToLower().Equals("udp");
            }
        }

        public static int FlyoutHeight
        {
            get
            {
                // Example: "UDP" gives 350, and any other protocol or an empty one gives 300.
                return IsTCPUDP ? 350 : 300;
            }
        }

        public static string Obfuscation
        {
            get
            {
                return _obfuscation;
            }
            set
            {
                _obfuscation = value;
                NotifyStaticPropertyChanged("Obfuscation");
            }
        }

        public static string SelectedProtocolCaption
        {
            get
            {
                // Null or empty gives an empty caption, so the label disappears. Any other value
                // gives the fixed caption text.
                if ((SelectedProtocol == string.Empty || SelectedProtocol == "" || SelectedProtocol == null))
                    return "";

                return "Connected Protocol :  ";
            }
        }

        public static string IPType
        {
            get
            {
                // Picks the dedicated or shared IP text from IsDedicated, which is why the
                // IsDedicated setter notifies this property.
                return IsDedicated
                    ? Resources.IPTypeDedicated
                    : Resources.IPTypeShared;
            }
        }

        public static bool IsIPTypeClickable
        {
            get
            {
                return !IsDedicated;
            }
        }

        public static bool IsDedicatedSubscribed
        {
            get
            {
                // True if any active add-on has a non-blank slug containing the dedicated-IP
                // marker. A missing profile, body or add-on list gives false through the
                // null-conditional chain.
                return AtomModel.Profile?.body?.ActiveAddons?.Any(
                           x => !string.IsNullOrWhiteSpace(x.Slug) && x.Slug.Contains(@"dedicated_ip"))
                       ?? false;
            }
        }
        public static string IKSEnabled
        {
            get
            {
                return _iksEnabled;
            }
            set
            {
                _iksEnabled = value;
                NotifyStaticPropertyChanged("IKSEnabled");
            }
        }
        public static string IsQuantumResistantServer
        {
            get
            {
                return _isQuantumResistantServer;
            }
            set
            {
                _isQuantumResistantServer = value;
                NotifyStaticPropertyChanged("IsQuantumResistantServer");
            }
        }

        public static int DoAchieved
        {
            get
            {
                return _doAchieved;
            }
            set
            {
                // Each set writes through to the user settings and saves them at once, even if the
                // value did not change. The field's starting value is read from the same settings
                // when the type is first initialized.
                _doAchieved = value;
                Common.UserSettings.IsDoAchieved = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("DoAchieved");
            }
        }

        /// <summary>
        /// Gets Rating Text shown to user
        /// </summary>
        public static string RatingText
        {
            get
            {
                return _ratingText;
            }
            set
            {
                _ratingText = value;
                NotifyStaticPropertyChanged("RatingText");
            }
        }

        public static bool IsFeedbackGiven
        {
            get
            {
                return _isFeedbackGiven;
            }
            set
            {
                _isFeedbackGiven = value;
                // Written through to the user settings and saved on every set, like DoAchieved.
                Common.UserSettings.IsFeedbackGiven = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("IsFeedbackGiven");
            }
        }
        public static bool IsFriendReffered
        {
            get
            {
                return _isFriendReffered;
            }
            set
            {
                _isFriendReffered = value;
                // Written through to the user settings and saved on every set, like DoAchieved.
                Common.UserSettings.IsFriendReffered = value;
                Common.SaveSettings(true);
                NotifyStaticPropertyChanged("IsFriendReffered");
            }
        }
        public static string SplitEnabled
        {
            get
            {
                return _splitEnabled;
            }
            set
            {
                _splitEnabled = value;
                NotifyStaticPropertyChanged("SplitEnabled");
            }
        }
        public static bool FlyoutIsOpen
        {
            get { return _flyoutIsOpen; }
            set
            {
                // Setting the current value again returns early and raises no event.
                if (value.Equals(_flyoutIsOpen)) return;
                _flyoutIsOpen = value;
                NotifyStaticPropertyChanged("FlyoutIsOpen");
            }
        }

        public static bool FeedbackFlyoutIsOpen
        {
            get { return _feedbackflyoutIsOpen; }
            set
            {
                // Same guard as FlyoutIsOpen. Unlike the other flyout flag, this field starts
                // true.
                if (value.Equals(_feedbackflyoutIsOpen)) return;
                _feedbackflyoutIsOpen = value;
                NotifyStaticPropertyChanged("FeedbackFlyoutIsOpen");

            }

        }

        /// <summary>
        /// Show Display port ports loader
        /// </summary>
        public bool IsDisplayPortsLoader
        {
            get { return _IsDisplayPortsLoader; }
            set
            {
                _IsDisplayPortsLoader = value;
                // Clickability is always set to the inverse of the loader, so the ports button is
                // disabled while the loader spins.
                IsEnablePortsClickable = !(value);
                NotifyOfPropertyChange(() => IsDisplayPortsLoader);
            }
        }

        /// <summary>
        /// Enable Disable Ports button
        /// </summary>
        private bool _IsEnablePortsClickable;
        public bool IsEnablePortsClickable
        {
            get { return _IsEnablePortsClickable; }
            set
            {
                _IsEnablePortsClickable = value;
                NotifyOfPropertyChange(() => IsEnablePortsClickable);

            }
        }

        /// <summary>
        /// Port forward message
        /// </summary>
        private string _EnabledPortsText;
        public string EnabledPortsText
        {
            get { return _EnabledPortsText; }
            set
            {
                _EnabledPortsText = value;
                NotifyOfPropertyChange(() => EnabledPortsText);
            }
        }

        /// <summary>
        /// Show speed measurement loader
        /// </summary>
        private string _downloadSpeedInMBs;
        public bool IsDisplaySpeedMeasurmentLoader
        {
            get { return _IsDisplaySpeedMeasurmentLoader; }
            set
            {
                // A plain instance flag raised through Caliburn.Micro. Unlike the ports loader, it
                // is not tied to any clickable state.
                _IsDisplaySpeedMeasurmentLoader = value;
                NotifyOfPropertyChange(() => IsDisplaySpeedMeasurmentLoader);

            }
        }
        private string _uploadSpeedInMBs;
        /// <summary>
        /// Gets or sets the download speed
        /// </summary>
        public string DownloadSpeedInMBs
        {
            get { return _downloadSpeedInMBs; }
            set
            {
                // Holds display text rather than a number. SetDefaultValueOfDownloadAndUploadSpeed
                // writes the placeholder dashes here.
                _downloadSpeedInMBs = value;
                NotifyOfPropertyChange(() => DownloadSpeedInMBs);
            }
        }

        /// <summary>
        /// Gets or sets the upload speed
        /// </summary>
        public string UploadSpeedInMBs
        {
            get { return _uploadSpeedInMBs; }
            set
            {
                _uploadSpeedInMBs = value;
                NotifyOfPropertyChange(() => UploadSpeedInMBs);
            }
        }       
        
        /// <summary>
        /// Port Forwarding Details Status
        /// </summary>
        public PortForwardingDetailsStatus PortForwardingDetailsStatus { get; set; }

        /// <summary>
        /// PF Failed Attempts Count
        /// </summary>
        public static int PFFailedAttemtps { get; set; }

        private bool _IsPFRetryEnabled;
        public bool IsPFRetryEnabled
        {
            get
            {
                return _IsPFRetryEnabled;
            }
            set
            {
                _IsPFRetryEnabled = value;
                if (value)
                {
                    // The order matters. Turning the loader off sets clickable to true as a side
                    // effect, and the next line then overrides it to false, so retry mode ends
                    // with no loader and a disabled ports button.
                    IsDisplayPortsLoader = false;
                    IsEnablePortsClickable = false;
                }
                else
                {
                    // Leaving retry mode re-enables the ports button but leaves the loader as it
                    // is.
                    IsEnablePortsClickable = true;
                }
                NotifyOfPropertyChange(() => IsPFRetryEnabled);
            }
        }
        private bool _isFreemium = false;
        public bool IsFreemium
        {
            get
            {
                return this._isFreemium;
            }
            set
            {
                // An instance flag raised through Caliburn.Micro, separate from the static
                // notifications.
                this._isFreemium = value;
                this.NotifyOfPropertyChange(() => this.IsFreemium);
            }
        }

        #endregion Status Panel Properties

        #region Status Actions

        /// <summary>
        /// Clears the current status
        /// </summary>
        public static void ClearStatus()
        {
            // This resets the server panel to empty values, sets the traffic units back to "KB"
            // and sets the port-forwarding failure count to 0. It does not touch CurrentStatus,
            // IsConnected or ConnectedTo. The duration timer is only stopped; a null timer is
            // skipped.
            Country = string.Empty;
            DisplayCity = string.Empty;
            IsNotCity = true;
            // Set after the message flags would allow, but false is stored regardless of
            // IsDisplayLocation, so this always clears the channel display.
            IsChannel = false;
            Title = string.Empty;
            Color = string.Empty;
            Ip = string.Empty;
            City = string.Empty;
            Flag = string.Empty;
            FlagBorder = 0;
            Heading = string.Empty;
            IsSessionRate = false;
            // The shared AtomModel is reset here as well, so its cancel button, server IP, server
            // address and dialed protocol are cleared along with the panel.
            AtomModel.ShowCancelButton = false;
            AtomModel.ServerIP = string.Empty;
            AtomModel.ServerAddress = string.Empty;
            AtomModel.DialedProtocol = string.Empty;
            Duration = string.Empty;
            BytesReceived = 0;
            BytesSent = 0;
            // The traffic counters go back to zero, with the unit labels reset to "KB" to match.
            MeasureUnitRcv = "KB";
            MeasureUnitSent = "KB";
            IKSEnabled = string.Empty;
            // An empty protocol makes the caption empty, IsTCPUDP false and FlyoutHeight 300.
            SelectedProtocol = string.Empty;
            Obfuscation = string.Empty;
            FlyoutIsOpen = false;
            IsDisplayStatusMessage = false;
            IsDisplayStatusLoader = false;
            Common.UtcError = null;
            PFFailedAttemtps = 0;
            if (DurationTimer != null)
            {
                DurationTimer.Stop();
            }
        }

        public void SetFavoriteIcon(StatusModel currentStatus)
        {
            // A null favorites list is replaced with an empty one, so the lookups below return
            // false instead of failing.
            if (Common.lstFavoriteLocation == null)
                Common.lstFavoriteLocation = new List<LocationModel>();

            // Quick and favorite connections match favorites by country name, and location
            // connections match by city name, both exact and case-sensitive. Any other source
            // leaves IsFavorite unchanged.
            if (AtomModel.connectingFrom == ConnectingFrom.Quick || AtomModel.connectingFrom == ConnectingFrom.Favorite)
            {
                IsFavorite = Common.lstFavoriteLocation.Any(x => x.Name == currentStatus.Country);
            }
            else if (AtomModel.connectingFrom == ConnectingFrom.Location)
            {
                IsFavorite = Common.lstFavoriteLocation.Any(x => x.Name == currentStatus.City);
            }
        }

        public void SetCountryCityFlag(StatusModel currentStatus)
        {
            // The connection source is saved as the enum's name before any branch runs, so it is
            // recorded for disconnected updates too.
            Common.UserSettings.ConnectingFrom = currentStatus.ConnectingFrom.ToString();

            // Reset first, so only the channel lookups below can turn the channel display back on
            // for this update.
            IsChannel = false;
            // With no country and a disconnected state, the whole location panel is cleared. What
            // shows next depends on whether a fastest-server lookup is in progress.
            if (string.IsNullOrEmpty(currentStatus.Country) && currentStatus.CurrentStatus == PelvaTec.Entity.Enums.CurrentStatus.Disconnected)
            {
                Country = string.Empty;
                City = string.Empty;
                DisplayCity = string.Empty;
                IsNotCity = true;
                IsChannel = false;
                Title = string.Empty;
                Color = string.Empty;
                Flag = string.Empty;
                FlagBorder = 0;

                // While the recommended server is being fetched, the fetching text and its loader
                // are shown and the fastest server is marked unavailable until a later status
                // reports it.
                if (currentStatus.IsFetchingFastestServer)
                {
                    StatusMessage = Resources.FetchingRecommendedServer;
                    IsDisplayStatusMessage = true;
                    IsDisplayStatusLoader = true;
                    IsFastestServerAvailable = false;
                }
                else
                {
                    IsDisplayStatusMessage = false;
                    IsDisplayStatusLoader = false;
                }
            }
            else if (string.IsNullOrEmpty(currentStatus.Country) && currentStatus.CurrentStatus == PelvaTec.Entity.Enums.CurrentStatus.Connecting && !currentStatus.IsIpUpdate)
            {
                // Connecting without a country yet, and not just an IP refresh, shows the
                // fetching-location text and loader. The panel fields keep their previous values.
                StatusMessage = Resources.FetchingLocationlbl;
                IsDisplayStatusLoader = true;
                IsDisplayStatusMessage = true;
                ShowFetchingMessage = true;
                NotifyStaticPropertyChanged(nameof(ShowFetchingMessage));
            }
            else
            {

                // A channel connection shows the saved shortcut name as the country, with no city
                // or flag. Title and colour come from the channel with exactly that name.
                // IsChannel = true only sticks if no status message is showing at this point,
                // because the message flags are cleared further down.
                if (currentStatus.ConnectingFrom == ConnectingFrom.Channel && currentStatus.CurrentStatus != PelvaTec.Entity.Enums.CurrentStatus.Disconnected)
                {
                    Country = Common.UserSettings.LastConnectedCustomShortcutName;
                    AtomModel.AfterConnectionLocation = Country;
                    City = string.Empty;
                    Flag = string.Empty;
                    if (AtomModel.Channels != null)
                    {
                        var SelectedChannel = AtomModel.Channels.Where(x => x.Name == Country).FirstOrDefault();
                        if (SelectedChannel != null)
                        {
                            Title = SelectedChannel.Title;
                            Color = SelectedChannel.Color;
                            IsChannel = true;
                        }
                    }
                }
                else
                {
                    // Country comes from the status when it has one. While connecting from Quick
                    // or Recent, it falls back to the location chosen before connecting. The inner
                    // test reads AtomModel.connectingFrom, not the status's own source. In any
                    // other case the previous Country is kept.
                    if (!string.IsNullOrEmpty(currentStatus.Country))
                    {
                        Country = currentStatus.Country;
                    }
                    else if (currentStatus.CurrentStatus == PelvaTec.Entity.Enums.CurrentStatus.Connecting)
                    {
                        if (AtomModel.connectingFrom == ConnectingFrom.Quick || AtomModel.connectingFrom == ConnectingFrom.Recent)
                        {
                            Country = AtomModel.BeforeConnectionLocation;
                        }
                    }

                    // City is filled the same way, falling back to the chosen location only for
                    // Location connections while connecting. Otherwise the previous City stays.
                    if (!string.IsNullOrEmpty(currentStatus.City))
                    {
                        City = currentStatus.City;
                    }
                    else if (currentStatus.CurrentStatus == PelvaTec.Entity.Enums.CurrentStatus.Connecting)
                    {
                        if (AtomModel.connectingFrom == ConnectingFrom.Location)
                        {
                            City = AtomModel.BeforeConnectionLocation;
                        }
                    }
                }
                // Always copied, even when empty. The Ip setter turns null into "".
                Ip = currentStatus.Ip;

                // A flag supplied by the status wins here, but the city lookup below can still
                // replace it.
                if (!string.IsNullOrEmpty(currentStatus.Flag))
                {
                    Flag = currentStatus.Flag;
                    FlagBorder = 1;
                }

                // The status message and loader are hidden for any update that reaches this
                // branch.
                IsDisplayStatusLoader = false;
                IsDisplayStatusMessage = false;
                // Cancel availability is mirrored from AtomModel so the tool tip updates with it.
                IsFastestServerAvailable = currentStatus.IsFastestServerAvailable;
                Atomstatus = AtomModel.ShowCancelButton;
                // When City matches a known city, ignoring case, its CountrySlug leads to the
                // country record. That record then overrides Flag and Country and fills
                // DisplayCity. A city missing from the list, or a slug matching no country, leaves
                // those fields as set above.
                if (!string.IsNullOrEmpty(City) && AtomModel.Cities?.Any(x => x.Name.ToLower() == City.ToLower()) == true)
                {
                    var CountrySlug = AtomModel.Cities.FirstOrDefault(x => x.Name.ToLower() == City.ToLower()).CountrySlug;

                    if (!string.IsNullOrEmpty(CountrySlug))
                    {
                        if (AtomModel.Countries.Any(x => x.CountrySlug.ToLower() == CountrySlug.ToLower()))
                        {
                            var Countrydetails = AtomModel.Countries.FirstOrDefault(x => x.CountrySlug.ToLower() == CountrySlug.ToLower());
                            Flag = Countrydetails.Flag;
                            FlagBorder = 1;
                            Country = Countrydetails.Name;
                            // Example: City "Lyon" with a country whose CountrySlug is "fr" gives
                            // DisplayCity "Lyon, fr" and sets IsNotCity to false.
                            DisplayCity = City + ", " + Countrydetails.CountrySlug;
                            IsNotCity = false;
                        }
                    }
                }
                // When the status had no flag, the flag is looked up from the country list by
                // name, ignoring case. If the name is not a country, it is tried as a channel
                // name, exact match, to fill title and colour instead.
                if (string.IsNullOrEmpty(currentStatus.Flag))
                {
                    if (!string.IsNullOrEmpty(Country) && AtomModel.Countries.Any(x => x.Name.ToLower() == Country.ToLower()))
                    {
                        Flag = AtomModel.Countries.FirstOrDefault(x => x.Name.ToLower() == Country.ToLower()).Flag;
                        FlagBorder = 1;
                    }
                    else if (!string.IsNullOrEmpty(Country))
                    {
                        if (AtomModel.Channels != null)
                        {
                            var SelectedChannel = AtomModel.Channels.Where(x => x.Name == Country).FirstOrDefault();
                            if (SelectedChannel != null)
                            {
                                Title = SelectedChannel.Title;
                                Color = SelectedChannel.Color;
                                IsChannel = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion Status Actions

        #region other properties

        public static bool IsDisplayStatusMessage
        {
            get
            {
                // Forced false while the status is the connecting text, whatever was stored.
                // Otherwise the stored value is returned.
                if (CurrentStatus == Resources.ConnectionStatusConnecting)
                    return false;

                return _isDisplayStatusMessage;
            }

            set
            {
                _isDisplayStatusMessage = value;
                NotifyStaticPropertyChanged("IsDisplayStatusMessage");
                // IsDisplayLocation is the negation of this flag, so it and the recommended label
                // are refreshed with it.
                NotifyStaticPropertyChanged("IsDisplayLocation");
                NotifyStaticPropertyChanged("IsDisplayRecommendedLabel");
            }
        }

        public static bool IsDisplayRecommendedLabel
        {
            // Always false, so the recommended label never shows. The notifications raised for it
            // only make bindings re-read this constant.
            get { return false; }
        }

        public static bool IsDisplayLocation
        {
            // The location area and the status message are never shown together. Through this,
            // IsChannel can only be set while the location is visible.
            get { return !IsDisplayStatusMessage; }
        }

        public string FavDashboardAutomationId
        {
            get
            {
                // Example: Country "Spain" with IsFavorite true gives "Spain_FavDashboard_True",
                // because bool formats as "True" or "False".
                return Country + "_FavDashboard_" + IsFavorite;
            }
        }
        public static bool IsFastestServerAvailable
        {
            get
            {
                return _isFastestServerAvailable;
            }
            set
            {
                _isFastestServerAvailable = value;
                // HideFavoriteButton is notified with it, though its getter returns a constant.
                NotifyStaticPropertyChanged("IsFastestServerAvailable");
                NotifyStaticPropertyChanged("HideFavoriteButton");
            }
        }
        public static string StatusMessage
        {
            get
            {
                return _statusMessage;
            }
            set
            {
                _statusMessage = value;
                NotifyStaticPropertyChanged("StatusMessage");
            }
        }

        public static bool IsDisplayStatusLoader
        {
            get
            {
                // Same rule as IsDisplayStatusMessage: hidden while the status is the connecting
                // text.
                if (CurrentStatus == Resources.ConnectionStatusConnecting)
                    return false;

                return _isDisplayStatusLoader;
            }
            set
            {
                _isDisplayStatusLoader = value;
                NotifyStaticPropertyChanged("IsDisplayStatusLoader");
            }
        }

        public static bool HideFavoriteButton
        {
            get
            {
                // Always true, so the favorite button stays hidden in every state.
                return true;
            }
        }

        public string DisplayNameHover
        {
            get
            {
                // Example: a DisplayName of "home.png" gives "home_selected.png".
                // DisplayNameSelected returns the same value.
                return DisplayName.Replace(".png", "_selected.png");
            }
        }

        public string DisplayNameSelected
        {
            get
            {
                return DisplayName.Replace(".png", "_selected.png");
            }
        }
        private string _DisplayItemName = string.Empty;
        public string DisplayItemName
        {
            get
            {
                return _DisplayItemName;
            }
            set
            {
                // The setter raises no change event, so bindings do not see later assignments.
                _DisplayItemName = value;
            }
        }
        public string UnreadNotificationCount
        {
            get
            {
                return this._unreadNotificationCount;
            }
            set
            {
                this._unreadNotificationCount = value;
                // Raised through Caliburn.Micro so the bound badge refreshes.
                this.NotifyOfPropertyChange(() => this.UnreadNotificationCount);
            }
        }
        #endregion

        private string _unreadNotificationCount;

        public IMessageBoxViewer MessageBoxViewer
        {
            get
            {
                // The viewer is resolved from the container on first use and kept for the life of
                // this instance.
                if (this._MessageBoxViewer == null)
                {
                    this._MessageBoxViewer = Caliburn.Micro.IoC.Get<IMessageBoxViewer>();
                }
                return this._MessageBoxViewer;
            }
        }
        private IMessageBoxViewer _MessageBoxViewer;
        public static IQuickConnectView _view { get; set; }
        
        /// <summary>
        /// gets or sets the SortingOptionsDropDown
        /// </summary>
        public BindableCollection<string> SortingOptionsDropDown
        {
            get => _sortingOptionsDropDown;
            set
            {
                _sortingOptionsDropDown = value;
                // Replacing the whole collection raises the change. Edits inside the collection
                // are reported by BindableCollection itself.
                NotifyOfPropertyChange(() => SortingOptionsDropDown);
            }
        }
        internal BindableCollection<string> _sortingOptionsDropDown;
        
        /// <summary>
        /// To show the Account Expired Message
        /// </summary>
        /// <param name="message">Message.</param>
        public MessageBoxResponse ShowAccountExpiredMessage(string message)
        {
            // The raw message is logged before the fallback is applied, so an empty message shows
            // up empty in the log.
            Logger.Info("ConnectionStatus - ShowAccountExpiredMessage - message:" + message);
            // An empty or null message falls back to the default expired text. The result is
            // the button pressed: Renew now, Switch account or Not now.
            return MessageBoxViewer.ShowAccountExpiredMessage(string.IsNullOrEmpty(message) == false ? message : Resources.AccountExpiredMessage);
        }


        /// <summary>
        /// This behaves the same as ShowAccountExpiredMessage, with a different default text.
        /// </summary>
        public MessageBoxResponse ShowGigaNewsAccountExpiredMessage(string message)
        {
            Logger.Info("ConnectionStatus - ShowGigaNewsAccountExpiredMessage - message:" + message);
            // The same viewer call and empty-message fallback as ShowAccountExpiredMessage, with a
            // different resource text as the default.
            return MessageBoxViewer.ShowAccountExpiredMessage(string.IsNullOrEmpty(message) == false ? message : Resources.GigaAccountExpiredMessage);
        }

        /// <summary>
        /// Shows the popup requesting the user to buy a purchase plan
        /// </summary>
        public async void ShowAccountWithNoSubscriptionMessage(PurchasePopupVia via)
        {
            // Everything runs on the UI dispatcher so the dialog can be shown from any thread.
            // Because the method is async void, callers cannot await it or catch its exceptions.
            await Application.Current.Dispatcher.InvokeAsync(()=>
            {
                // The view event is sent before the dialog opens. If there is no login reply, the
                // email is passed as null.
                _mixpanelService.SendViewPurchasePopup(Common.loginReply?.body?.Email, via);
                // The dialog uses Yes/No buttons labelled buy and cancel, and its result is
                // compared with OK to detect the buy choice.
                if (MessageBoxExtended.Show(Resources.AccountWithNoSubscriptionMessage, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.BuyNowButtonText, Resources.Cancel, true) == MessageBoxResult.OK)
                {
                    // The click event is sent, and the browser opened, only when the buy button is
                    // chosen.
                    _mixpanelService.SendClickPurchasePopup(Common.loginReply?.body?.Email, via);
                    Helper.BrowserHelper.OpenBrowser("", Common.GenerateLink("https://www.vendor.example/vpn/"), true);
                }
            });
        }

        /// <summary>
        /// To set default values of download and upload speed
        /// </summary>
        internal void SetDefaultValueOfDownloadAndUploadSpeed()
        {
            // Placeholder text shown before any speed has been measured.
            DownloadSpeedInMBs = "--.-- Mb/s";
            UploadSpeedInMBs = "--.-- Mb/s";
        }
        /// <summary>
        /// To get the recommended location for freemium version
        /// </summary>
        /// <returns></returns>
        public LocationModel GetRecommendedLocationForFreemium()
        {
            // Prefers the first country flagged as recommended for freemium, in list order.
            CountryModel recommendedCountry = AtomModel.Countries.FirstOrDefault(x => x.IsRecommendedForFreemium);
            CityModel recommendedCity = new CityModel();
            // For a class type, default is null, so this fallback runs when no country is flagged
            // and takes the first unlocked country instead.
            if (recommendedCountry == default)
            {
                recommendedCountry = AtomModel.Countries.FirstOrDefault(x => !x.IsLocked);
            }
            // Takes the first city whose CountrySlug equals the country's exactly, case-sensitive,
            // which may be null. The empty CityModel created above is always replaced here.
            recommendedCity = AtomModel.Cities.FirstOrDefault(x => x.CountrySlug == recommendedCountry.CountrySlug);
            LocationModel model = new LocationModel();
            // Matching properties are copied from the country into the new model first, and then
            // Country and City are set explicitly.
            Extension.CopyProperties(recommendedCountry, model);
            model.Country = recommendedCountry;
            model.City = recommendedCity;
            return model;
        }

        /// <summary>
        /// On Home Pressed.
        /// </summary>
        public virtual void Home()
        {
            // The publish task is discarded, so this returns at once and any failure in publishing
            // is not seen here.
            _ = Caliburn.Micro.IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(new OnBack());
        }
        
        #region ConnectionState

        /// <summary>
        /// Connection state inside control
        /// </summary>
        private enum ConnectionState
        {
            /// <summary>
            /// VpnState returns these member names as text, and Connected takes precedence over
            /// Connecting.
            /// </summary>
            Disconnected = 0,
            Connecting = 1,
            Connected = 2
        }

        #endregion

        /// <summary>
        /// Gets or sets if speed test is enabled or not.
        /// </summary>
        public static bool ShowSpeedTestProgressRingBeforeConnection
        {
            get
            {
                return _showSpeedTestProgressRingBeforeConnection;
            }
            set
            {
                // A plain notified flag. Nothing else in this class writes it.
                _showSpeedTestProgressRingBeforeConnection = value;
                NotifyStaticPropertyChanged("ShowSpeedTestProgressRingBeforeConnection");
            }
        }
        private static bool _showSpeedTestProgressRingBeforeConnection = false;
        public static bool ShowSpeedTestProgressRingDuringConnection
        {
            get
            {
                return _showSpeedTestProgressRingDuringConnection;
            }
            set
            {
                // Set by the IsConnected setter: true only when connected with network analysis
                // enabled.
                _showSpeedTestProgressRingDuringConnection = value;
                NotifyStaticPropertyChanged("ShowSpeedTestProgressRingDuringConnection");
            }
        }
        private static bool _showSpeedTestProgressRingDuringConnection = false;
    }
}
