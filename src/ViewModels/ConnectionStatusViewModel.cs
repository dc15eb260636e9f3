/*
 * Keeps the VPN status screen, tray menu, notifications and analytics in step with events from the
 * connection service. The constructor subscribes the status, disconnect and traffic handlers,
 * guarded by the AtomModel.IsEventsRegister flag. StatusHandling handles IP-only updates,
 * Disconnected, Connected and in-between states. It swaps the tray click handler between connect
 * and disconnect, starts or resumes the duration timer, and publishes OnErrorMessage and
 * OnShowLoader through the event aggregator. AddRecent stores the finished session in the recent
 * list with any thumbs rating and refreshes the fastest location in the background. The tray
 * connect handler checks the account state before dialing the fastest city or a quick connect.
 */
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Interfaces;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.Shell;
using PelvaTec.App.UserControls;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.AllLocations;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Action = PelvaTec.Entity.Enums.Action;

namespace PelvaTec.App.ViewModels
{
    public class ConnectionStatusViewModel : ConnectionStatus
    {
        private readonly IAtomService _atomService;
        private readonly ISentryService _sentryService;
        private readonly IMixpanelService _mixpanelService;
        private readonly IEventAggregator _events;
        private readonly IDialerToServerService _dialerToServerService;
        /// <summary>
        /// Used only by the tray disconnect handler, to run a pending automatic update once the
        /// disconnect has been requested.
        /// </summary>
        private UpdateViewModel _updateViewModel;
        /// <summary>
        /// Its FastestLocation is written by the background refreshes after a disconnect or error
        /// and read by the tray connect handler to choose the city to dial.
        /// </summary>
        private CountriesConnectViewModel _countriesConnectViewModel;

        private ILogger _logger;
        public ConnectionStatusViewModel(IDialerToServerService dialerToServerService, IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService, IEventAggregator events, UpdateViewModel updateViewModel, CountriesConnectViewModel countriesConnectViewModel, ILogger logger)
        {
            _atomService = atomService;
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _events = events;
            _updateViewModel = updateViewModel;
            _dialerToServerService = dialerToServerService;
            _countriesConnectViewModel = countriesConnectViewModel;
            _logger = logger;
            try
            {
                // AtomModel.IsEventsRegister is read and set through the type, not an instance, so
                // only the first view model built while it is false subscribes. Later instances
                // attach nothing, so a status change does not run the handlers once per instance.
                if (!AtomModel.IsEventsRegister)
                {

                    _atomService.StatusChanged += StatusHandling;
                    _atomService.DisconnectedOccured += AddRecent;
                    _atomService.PacketTransmitOccured += ShowPacketTransmission;
                    // The three handlers are attached before RegisterEvents is called, so the
                    // first event the service raises already reaches them.
                    _atomService.RegisterEvents();
                    // The tray menu click starts wired to connect. StatusHandling swaps it for the
                    // disconnect handler on Connected and back again on Disconnected.
                    Common.eventHandler += OnTrayContextMenuConnect_Click;
                    AtomModel.IsEventsRegister = true;

                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// A count of zero leaves the previous figure and its unit in place, so a tick that reports
        /// only one direction does not blank the other. Example: BytesRecieved 0 and BytesSent 512
        /// update only the sent figure and its unit.
        /// </summary>
        public void ShowPacketTransmission(StatusModel model)
        {
            try
            {

                if (model.BytesRecieved > 0)
                {
                    BytesReceived = model.BytesRecieved;
                    MeasureUnitRcv = model.MeasureUnitRcv;
                }
                if (model.BytesSent > 0)
                {
                    BytesSent = model.BytesSent;
                    MeasureUnitSent = model.MeasureUnitSent;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Called by the connection service on disconnect. A pool task resets the location display
        /// and recomputes the fastest location without holding the caller. The session is then
        /// added to the recent list with its rating, and last of all the saved preferred servers
        /// are cleared. Each stage has its own try, so a failure in one does not stop the later
        /// ones.
        /// </summary>
        public void AddRecent(AfterConnectionModel model)
        {
            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        // A blank Disconnected status with IsFetchingFastestServer set is passed
                        // to SetCountryCityFlag, so the location display is reset while the new
                        // fastest server is looked up.
                        StatusModel status = new StatusModel();
                        status.CurrentStatus = Entity.Enums.CurrentStatus.Disconnected;
                        status.Country = string.Empty;
                        status.Ip = string.Empty;
                        status.Flag = string.Empty;
                        status.IsFetchingFastestServer = true;
                        SetCountryCityFlag(status);
                        // Freemium accounts get the recommended location. Everyone else gets the
                        // fastest location for the protocol currently selected in the settings.
                        if (Common.loginReply.body.IsFreemium)
                        {
                            _countriesConnectViewModel.FastestLocation = GetRecommendedLocationForFreemium();
                        }
                        else
                        {
                            // .Result blocks only this pool thread until the lookup finishes,
                            // because the call sits inside Task.Run.
                            _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                });
                // A null model, a missing recent list or a dedicated-IP session skips the recent
                // list. The pending favorites removal below still runs in all three cases.
                if (model != null && AtomModel.LocationsRecent != null && model.ConnectionType != ConnectingFrom.Dedicated)
                {
                    // Common.LocationRatedType holds the rating given through ThumbsUp or
                    // ThumbsDown during the session. None keeps whatever flags the model already
                    // carries.
                    switch (Common.LocationRatedType)
                    {
                        case RatedType.ThumbsUp:
                            model.GotThumbsUp = true;
                            model.GotThumbsDown = false;
                            break;
                        case RatedType.ThumbsDown:
                            model.GotThumbsUp = false;
                            model.GotThumbsDown = true;
                            break;
                        default:
                            break;
                    }
                    // The list that receives the entry depends on how the connection was started.
                    // A City entry also needs a non-null City. Any other type adds nothing, but
                    // the rating is still reset and the recent list saved.
                    if (model.ConnectionType == ConnectingFrom.Country)
                        Common.AddRecentCountryToList(model.CountryName, model.NasIdentifier, model.GotThumbsUp, model.GotThumbsDown);
                    else if (model.ConnectionType == ConnectingFrom.City && model.City != null)
                        Common.AddRecentCityToList(model.City, model.NasIdentifier, model.GotThumbsUp, model.GotThumbsDown);
                    else if (model.ConnectionType == ConnectingFrom.ChannelDialer)
                    {
                        Common.AddedRecentChannelToList(model.Channel);
                    }
                    // The rating is reset before the save, so the next session starts unrated even
                    // if saving fails.
                    Common.LocationRatedType = RatedType.None;
                    Common.SaveRecentLocation();
                    // The recent panel shows the first entry of the recent list as it stands after
                    // the save.
                    ConnectionStatus.RecentlyConnected = AtomModel.LocationsRecent.FirstOrDefault();
                }
                _countriesConnectViewModel.MarkRemoveFavoritesFromPendingList();
            }
            catch (Exception ex)
            {

            }
            try
            {
                // The preferred server list is emptied and saved after each disconnect. The
                // Connected branch of StatusHandling refills it from
                // AtomModel.UserPreferenceServers when the next session comes up.
                Common.UserSettings.UserPreferenceServers = new List<ServerPreference>();
                Common.SaveSettings(true);
            }
            catch
            {
            }
        }
        /// <summary>
        /// An async void handler for the service's status event, so nothing awaits it and an
        /// exception thrown after an await is not caught here. A UTB event returns early. An
        /// IP-only update refreshes just the location. Other events branch on Disconnected,
        /// Connected or any other state, then share the banner step and the dedicated-IP check at
        /// the end.
        /// </summary>
        public async void StatusHandling(StatusModel currentStatus)
        {
            // The dialog offers reconnect or wait. OK or Yes calls ReconnectAfterUTB. Either way
            // the handler returns without touching the connection flags or the dedicated-IP check.
            if (currentStatus.IsUTBOccured)
            {
                MessageBoxResult result = MessageBoxExtended.Show(Resources.UTBDialogDescription, Resources.UTBDialogTitle, System.Windows.MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.UTBDialogReconnectButton, Resources.UTBDialogWaitButton);
                if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                {
                    _atomService.ReconnectAfterUTB();
                }
                return;
            }
            // IsDedicated follows the shared AtomModel.connectingFrom, not a field of the event,
            // so it shows how the current connection was started.
            if (AtomModel.connectingFrom == ConnectingFrom.Dedicated)
            {
                ConnectionStatus.IsDedicated = true;
            }
            else
            {
                ConnectionStatus.IsDedicated = false;
            }
            // An empty server IP keeps the previous Common.ServerIp. ShowKillSessionMessage later
            // sends that value when killing a dedicated session.
            if (!string.IsNullOrEmpty(currentStatus.ServeIP))
            {
                Common.ServerIp = currentStatus.ServeIP;
            }
            // An IP-only update refreshes the location and favorite icon but leaves the connection
            // flags, timer and tray menu alone. An empty country still goes through, after a
            // failure event is sent to Mixpanel.
            if (currentStatus.IsIpUpdate)
            {
                if (string.IsNullOrEmpty(currentStatus.Country))
                {
                    var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("error", "Returned location is empty");
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_get_connected_location, AtomModel.HostingID, properties);

                }
                
                SetCountryCityFlag(currentStatus);
                SetFavoriteIcon(currentStatus);
            }
            else
            {
                
                // For every other event, the status text and location are shown before the handler
                // branches on the state.
                ConnectionStatus.CurrentStatus = currentStatus.StatusString;

                SetCountryCityFlag(currentStatus);

                if (currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Disconnected)
                {
                    // The speed test ring is shown again only when network analysis is on and a
                    // speed test process has already started.
                    if (AtomModel.IsEnableNetworkAnalysis && SpeedMeasurementModel.IsConnectionSpeedTestProcessStarted)
                    {
                        ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = true;
                    }

                    ConnectionStatus.IsConnecting = false;
                    ConnectionStatus.IsConnected = false;

                    // Clearing IsSessionRate lets the next connected session be rated and prompted
                    // again.
                    ConnectionStatus.IsSessionRate = false;
                    ConnectionStatus.Duration = string.Empty;
                    ConnectionStatus.BytesReceived = 0;
                    ConnectionStatus.BytesSent = 0;
                    // The traffic baselines in AtomModel are zeroed together with the displayed
                    // counters, so the next session counts from zero.
                    AtomModel.LastByteRecieved = 0;
                    AtomModel.LastByteSent = 0;
                    // The timer is stopped only if one exists, since a disconnect can arrive
                    // before any connection has created it.
                    if (ConnectionStatus.DurationTimer != null)
                    {
                        ConnectionStatus.DurationTimer.Stop();
                    }
                    // Both handlers are removed before connect is added back, so exactly one is
                    // attached. Removing a delegate that is not subscribed does nothing in C#, so
                    // repeated Disconnected events do not stack subscriptions.
                    Common.eventHandler -= OnTrayContextMenuDisconnect_Click;
                    Common.eventHandler -= OnTrayContextMenuConnect_Click;
                    Common.eventHandler += OnTrayContextMenuConnect_Click;
                    Common.RemoveMenuItem(Resources.ContextMenuItemDisconnect);
                    Common.AddConnectMenuItem(Resources.ContextMenuItemConnect);
                    // IsFromReconnectOnLaunch marks state restored at startup, and no notification
                    // is shown for it.
                    if (Common.UserSettings.ShowAlerts && !currentStatus.IsFromReconnectOnLaunch)
                    {
                        Common.Notification(Resources.AppTitle, Resources.NotificationVPNDisconnected);
                    }
                    // When the user has logged out, the logout message is published only once the
                    // tunnel reports Disconnected, and it asks for the tray icon to be cleared.
                    if (Common.IsUserLoggedOut)
                    {
                        await _events.PublishOnUIThreadAsync(new OnLogoutAttemptMessage { ClearTrayIcon = true });
                    }
                    // The error banner appears only when kill switch (IKS) is off. With IKS on,
                    // the resume or reconnect dialog below is shown instead.
                    if (currentStatus.ErrorOccured && !currentStatus.IsIksEnable)
                    {
                        // Convert.ToInt32 turns a null code into 0, which is then looked up like
                        // any other code.
                        var generalError = Common.GetGeneralError(Convert.ToInt32(currentStatus?.ErrorCode));
                        // A message ending in a colon gets the raw code appended. Example: "Unable
                        // to connect:" with code 5 becomes "Unable to connect: 5".
                        if (generalError.Message.Trim().EndsWith(":"))
                            generalError.Message = generalError.Message.Trim() + " " + currentStatus?.ErrorCode;
                        // Action is compared as a string. When it is None and there is no URL, the
                        // button becomes an Error action. Its caption is built from the first
                        // letter upper-cased plus the rest of "Error", so the result is "Error".
                        if (generalError.Action.ToString() == Action.None.ToString() && string.IsNullOrEmpty(generalError.Url))
                        {
                            generalError.Action = Action.Error.ToString();
                            generalError.Cta = generalError.Action.ToString().First().ToString().ToUpper() + Action.Error.ToString().Substring(1);
                        }
                        // The banner is kept in Common.UtcError as well as published.
                        Common.UtcError = new OnErrorMessage
                        {
                            IsError = true,
                            Heading = generalError.Title,
                            Message = generalError.Message,
                            ActionButtonText = generalError.Cta,
                            ActionButtonUrl = generalError.Url,
                            ShowCloseButton = true,
                            BackgroundColor = "#FFD5D5",
                            Action = generalError.Action,
                            RetryAble = false,
                            Code = generalError.Code,
                        };
                        await _events.PublishOnUIThreadAsync(Common.UtcError);
                        Common.MixPanelPropertiesDictionary = currentStatus.MixPanelPropertiesDictionary;
                        // The event's analytics properties are copied into a new dictionary, so
                        // adding vpn_state and is_timeout leaves
                        // Common.MixPanelPropertiesDictionary unchanged.
                        var _properties = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
                        _properties.Add("vpn_state", "disconnected");
                        _properties.Add("is_timeout", false);
                        _mixpanelService.FireEvent(MixpanelEvents.app_view_troubleshoot, AtomModel.HostingID, _properties);
                        // After an error, the fastest location is refreshed in the background with
                        // the same freemium or protocol rule as AddRecent.
                        Task.Run(() =>
                        {
                            try
                            {
                                if (Common.loginReply.body.IsFreemium)
                                {
                                    _countriesConnectViewModel.FastestLocation = GetRecommendedLocationForFreemium();
                                }
                                else
                                {
                                    _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    }
                    else
                    {
                        ShowSurveyMessage();
                    }

                    ConnectionStatus.Heading = string.Empty;
                    if (currentStatus.IsIksEnable)
                    {
                        // The IKS dialog runs on the UI dispatcher. Resume stops the dialog timer,
                        // turns IKS off and logs the UTC interface. Reconnect stops the timer and
                        // redials from IKS.
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            MessageBoxResult result = MessageBoxExtended.Show(Resources.ResumeInternetMessage, Resources.UnabletoConnectHeading, System.Windows.MessageBoxButton.YesNo, Resources.UnabletoConnectHeading, false, Resources.Resume, Resources.Reconnect, isRetryable: true, isCustomTitle: false, isDelay: false, isShowUIButtonAsMessage: false, isUTB: true);
                            if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                            {
                                MessageBoxExtended.StopTimer();
                                _atomService.DisableIKS();
                                var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                                properties.Add("selected_interface", "UTC");
                                _mixpanelService.FireEvent(MixpanelEvents.app_resume_internet_iks, AtomModel.HostingID, properties);
                            }
                            else
                            {
                                MessageBoxExtended.StopTimer();
                                _atomService.RedialFromIKS();
                            }
                        });
                    }
                }
                else if (currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Connected)
                {
                    // The session count is incremented here and stored by the SaveSettings call a
                    // few lines below.
                    Common.UserSettings.NumberOfSessions++;
                    ConnectionStatus.CurrentStatus = "";

                    ConnectionStatus.IsConnecting = false;
                    ConnectionStatus.IsConnected = true;
                    // The label prefers DisplayCity, then City, then Country. Example: an empty
                    // DisplayCity and a City of Lyon give Lyon.
                    ConnectionStatus.ConnectedCountry = !string.IsNullOrEmpty(ConnectionStatus.DisplayCity) ? ConnectionStatus.DisplayCity : (!string.IsNullOrEmpty(ConnectionStatus.City) ? ConnectionStatus.City : ConnectionStatus.Country); ;

                    Common.UserSettings.ConnectingFrom = currentStatus.ConnectingFrom.ToString();
                    Common.SaveSettings(true);
                    SetFavoriteIcon(currentStatus);
                    // DoAchieved still holds the value from before this event, because it is
                    // refreshed from UserSettings.IsDoAchieved only further down.
                    if (ConnectionStatus.DoAchieved == 1)
                    {
                        ConnectionStatus.RatingText = Resources.ConnectionFeedbackText;
                    }
                    else
                    {
                        ConnectionStatus.RatingText = Resources.RatingText;
                    }
                    if (!currentStatus.IsFromReconnectOnLaunch)
                    {
                        startDurationtimer();
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            try
                            {
                                MessageBoxExtended.closebox();
                            }
                            catch (Exception e)
                            {

                            }
                        });
                        _logger.Info("Protocol Slug 3:" + AtomModel.DialedProtocolForConnectionDetails, null);
                        ConnectionStatus.SelectedProtocol = AtomModel.DialedProtocolForConnectionDetails;
                        ConnectionStatus.Obfuscation = AtomModel.IsObfuscatedServer ? "Enabled" : "Disabled";
                    }
                    else
                    {
                        // ReadBgVpnDetails must finish first, because ContinueConnectedTime reads
                        // Common.bgVpnModel.ConnectedTime.
                        await Common.ReadBgVpnDetails();
                        ContinueConnectedTime(); ;
                        ConnectionStatus.SelectedProtocol = Common.bgVpnModel.ConnectedProtocol;
                        ConnectionStatus.Obfuscation = Common.bgVpnModel.Obfuscation;
                    }
                    // This mirrors the swap on Disconnected: only the disconnect handler stays
                    // attached, and the tray item reads Disconnect.
                    Common.eventHandler -= OnTrayContextMenuConnect_Click;
                    Common.eventHandler -= OnTrayContextMenuDisconnect_Click;
                    Common.eventHandler += OnTrayContextMenuDisconnect_Click;
                    Common.RemoveMenuItem(Resources.ContextMenuItemConnect);
                    Common.AddConnectMenuItem(Resources.ContextMenuItemDisconnect);

                    if (Common.UserSettings.ShowAlerts && !currentStatus.IsFromReconnectOnLaunch)
                    {
                        Common.Notification(Resources.AppTitle, Resources.NotificationVPNConnected);

                    }

                    // Connections started from a channel wait four seconds on a pool thread. The
                    // channel URL opens only if AtomModel still reports connected, so a quick drop
                    // opens nothing.
                    Task.Run(async () =>
                    {
                        if (AtomModel.connectingFrom == ConnectingFrom.ChannelDialer)
                        {
                            await Task.Delay(4000);
                            if (AtomModel.IsConnected)
                            {
                                Common.OpenChannelUrlAfterConnected(Common.ChannelUrlAfterConnection);
                            }
                        }
                    });

                    // Fastest and Recent connections record the country in the recent list at
                    // connect time, with no rating. Those connections are not added by AddRecent.
                    if ((AtomModel.ConnectedTo == ConnectedTo.Fastest || AtomModel.ConnectedTo == ConnectedTo.Recent))
                    {
                        Common.AddRecentCountryToList(currentStatus.Country, "", false, false);
                        Common.SaveRecentLocation();
                        ConnectionStatus.RecentlyConnected = AtomModel.LocationsRecent.FirstOrDefault();
                    }
                    // The session prompt event fires only while this session is unrated. Its type
                    // is rating when DoAchieved is 1 and DO otherwise.
                    if (!ConnectionStatus.IsSessionRate)
                    {
                        var _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                        if (ConnectionStatus.DoAchieved == 1)
                        {
                            _properties.Add("type", "rating");
                        }
                        else
                        {
                            _properties.Add("type", "DO");
                        }
                        _properties.Add("prompt-type", "in-session");

                        _mixpanelService.FireEvent(MixpanelEvents.app_view_session_prompt, AtomModel.HostingID, _properties);
                    }
                    ShowSurveyMessage();
                    // The current-location heading is shown only when a country is known.
                    if (!string.IsNullOrEmpty(ConnectionStatus.Country))
                    {
                        ConnectionStatus.Heading = Resources.HeadingCurrentLocation;
                    }
                    else
                    {
                        ConnectionStatus.Heading = string.Empty;
                    }

                    // These connection detail labels are refreshed after the prompt decisions
                    // above, which used the earlier DoAchieved value.
                    ConnectionStatus.DoAchieved = Common.UserSettings.IsDoAchieved;
                    ConnectionStatus.IKSEnabled = AtomModel.IsIksEnable ? Resources.ON : Resources.OFF;
                    ConnectionStatus.IsQuantumResistantServer = AtomModel.IsQuantumResistantServer ? Resources.Enabled : Resources.Disabled;
                    ConnectionStatus.SplitEnabled = AtomModel.IsSplitEnable ? Resources.ON : Resources.OFF;
                    ConnectionStatus.CurrentStatus = currentStatus.StatusString;
                    ShowLoader(false);
                    try
                    {
                        // The preferred servers from this connection replace the saved list. When
                        // AtomModel has none, the list stays as the last disconnect left it.
                        if (AtomModel.UserPreferenceServers != null)
                        {
                            Common.UserSettings.UserPreferenceServers = new List<ServerPreference>();
                            foreach (var serverPreference in AtomModel.UserPreferenceServers)
                            {
                                Common.UserSettings.UserPreferenceServers.Add(serverPreference);
                            }
                            Common.SaveSettings(true);
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Any other state is treated as in progress: progress shown, counters and
                    // duration cleared, and the cancel button follows AtomModel.ShowCancelButton.
                    ConnectionStatus.IsConnecting = true;
                    ConnectionStatus.IsConnected = false;
                    ConnectionStatus.Atomstatus = AtomModel.ShowCancelButton;
                    if (AtomModel.IsEnableNetworkAnalysis)
                    {
                        ConnectionStatus.ShowSpeedTestProgressRingBeforeConnection = false;
                    }
                    ConnectionStatus.Duration = string.Empty;
                    ConnectionStatus.BytesReceived = 0;
                    ConnectionStatus.BytesSent = 0;
                    // Only city connections keep the city label. Every other kind clears it and
                    // marks the location as not a city.
                    if (AtomModel.connectingFrom != ConnectingFrom.City)
                    {
                        ConnectionStatus.DisplayCity = string.Empty;
                        ConnectionStatus.IsNotCity = true;
                    }
                    // With no country known yet, the flag and its border are cleared.
                    if (string.IsNullOrEmpty(ConnectionStatus.Country))
                    {
                        ConnectionStatus.Flag = string.Empty;
                        ConnectionStatus.FlagBorder = 0;
                    }
                    // When an app survey is pending, any banner is cleared from a pool task
                    // without waiting.
                    if (AtomModel.ShowAppSurvey && Common.AppSurvey != null)
                    {
                        Task.Run(async
                            () =>
                        {
                            await _events.PublishOnUIThreadAsync(new OnErrorMessage
                            {
                                IsError = false
                            });
                        });

                    }
                    // A kill-session prompt still open when a new attempt begins is closed on the
                    // dispatcher, and its busy flag is cleared.
                    if (Common.KillMessageBoxIsBusy)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            try
                            {
                                Common.KillMessageBoxIsBusy = false;
                                MessageBoxExtended.closebox();
                            }
                            catch (Exception e)
                            {

                            }
                        });
                    }
                    if (ConnectionStatus.FlyoutIsOpen)
                    {
                        ConnectionStatus.FlyoutIsOpen = false;
                    }
                    ShowLoader(false);
                }
                // For every non-IP event: while a connection is in progress with the internet down
                // on the connect screen, a no-internet warning banner is shown. Otherwise the
                // banner is cleared, unless a survey is pending or the event carried an error.
                if (AtomModel.IsConnecting && AtomModel.IsInternetDown && AtomModel.ActiveTab == TabScreen.ConnectScreen)
                {
                    Task.Run(async () =>
                    {
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = true,
                            Heading = Resources.Warning + " ",
                            Message = Resources.NoInternetConnection,
                            BackgroundColor = "#FFEDBF",
                            ShowCloseButton = true
                        });
                    });
                }
                else if (!AtomModel.ShowAppSurvey && !currentStatus.ErrorOccured)
                {
                    Task.Run(async () =>
                    {
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage
                        {
                            IsError = false
                        });
                    });
                }
            }

            // Dedicated Ip flow 
            if (currentStatus.CurrentStatus != Entity.Enums.CurrentStatus.Connected)
            {
                // Any status other than Connected re-arms the dedicated-IP check, so it runs once
                // per connection.
                Common.IsRunDedicatedIpFlow = true;
            }
            // The flag is cleared first, so later Connected events of the same session do not
            // prompt again. An IP that differs from the assigned dedicated IP opens the
            // kill-session prompt, unless one is already busy. A matching IP while a prompt is
            // busy hides the loader and closes that prompt.
            if (AtomModel.connectingFrom == ConnectingFrom.Dedicated && currentStatus.CurrentStatus == Entity.Enums.CurrentStatus.Connected && currentStatus.Ip != null && Common.IsRunDedicatedIpFlow)
            {
                Common.IsRunDedicatedIpFlow = false;
                if (currentStatus.Ip != AtomModel.dedicatedIP.body.dedicated_ip_detail.ip && !Common.KillMessageBoxIsBusy)
                {
                    await Application.Current.Dispatcher.InvokeAsync(() => ShowKillSessionMessage());
                }
                else if (currentStatus.Ip == AtomModel.dedicatedIP.body.dedicated_ip_detail.ip && Common.KillMessageBoxIsBusy)
                {
                    ShowLoader(false);
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        try
                        {
                            Common.KillMessageBoxIsBusy = false;
                            MessageBoxExtended.closebox();
                        }
                        catch (Exception e)
                        {

                        }
                    });

                }
            }
        }
        /// <summary>
        /// The loader message is published on the UI thread from a pool task. Callers do not wait,
        /// so it can land after the caller's later steps.
        /// </summary>
        private void ShowLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowLoader { ShowLoader = show });
            });
        }
        private void ShowSurveyMessage()
        {
        }
        /// <summary>
        /// Tray connect. It hides the buy-premium prompt and closes every window except the first.
        /// It then dials only when disconnected and the account has a subscription and is not
        /// expired, disabled or inactive. For each of those failing account states it shows the
        /// matching message instead.
        /// </summary>
        private async void OnTrayContextMenuConnect_Click(object sender, EventArgs e)
        {
            try
            {
                Common.HideBuyPremium();
                bool? isFreemium = Common.loginReply?.body?.IsFreemium;
                var windows = System.Windows.Application.Current.Windows;
                if (windows != null && windows.Count > 1)
                {
                    // The loop walks down from the last window to index 1. Closing a window
                    // removes it from the collection, so counting down keeps the indices still to
                    // visit valid, and window 0 stays open.
                    for (int i = windows.Count - 1; i > 0; i--)
                    {
                        windows[i].Close();
                    }
                }

                if (AtomModel.IsDisconnected)
                {
                    if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser)
                    {
                        await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                        ConnectionStatus.ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                        ConnectionStatus.CurrentStatus = Resources.ConnectionStatusConnecting;
                        ConnectionStatus.IsConnecting = true;
                        ConnectionStatus.Heading = string.Empty;
                        // AtomModel.IsConnecting blocks a second dial while one is already in
                        // progress, and shows the already-connecting message instead.
                        if (!AtomModel.IsConnecting)
                        {
                            AtomModel.IsConnecting = true;
                            AtomModel.IsCancelled = false;
                            ConnectionStatus.ConnectedTo = ConnectedTo.Fastest;
                            AtomModel.connectingFrom = ConnectingFrom.City;
                            AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.Connectscreen;
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.Tray;
                            // With a known fastest location, the handler shows its country and
                            // city and dials that city. With none, QuickConnect is called and the
                            // service picks the server.
                            if (_countriesConnectViewModel.FastestLocation != null)
                            {
                                AtomModel.ConnectedTo = ConnectedTo.FastestCity;
                                SetCountryCityFlag(new StatusModel { Country = _countriesConnectViewModel.FastestLocation.CountrySlug, City = _countriesConnectViewModel.FastestLocation.City.Name, CurrentStatus = Entity.Enums.CurrentStatus.Disconnected });
                                var protocol = string.Empty;
                                // Automatic protocol sends the literal "Automatic". Otherwise the
                                // selected protocol's name is sent.
                                if (Common.UserSettings.IsAutomaticProtocol)
                                {
                                    protocol = "Automatic";
                                }
                                else
                                {
                                    protocol = Common.UserSettings.SelectedProtocol.Name;
                                }
                                // Together with the next check, a locked city is dialed only when
                                // the account status is INACTIVE and isFreemium is not true. Every
                                // other locked case resets both connecting flags and shows buy
                                // premium.
                                if (isFreemium == true && Common.SelectedVpnUsername?.status == UserStatusCode.INACTIVE.ToString() && _countriesConnectViewModel.FastestLocation.City.IsLocked)
                                {
                                    AtomModel.IsConnecting = false;
                                    ConnectionStatus.IsConnecting = false;
                                    Common.ShowBuyPremium();
                                    return;
                                }
                                if (Common.SelectedVpnUsername?.status != UserStatusCode.INACTIVE.ToString() && _countriesConnectViewModel.FastestLocation.City.IsLocked)
                                {
                                    AtomModel.IsConnecting = false;
                                    ConnectionStatus.IsConnecting = false;
                                    Common.ShowBuyPremium();
                                    return;
                                }
                                await _atomService.ConnectCity(_countriesConnectViewModel.FastestLocation.City.Name, protocol, Common.UserSettings.IsConnectToFallback);
                            }
                            else
                            {
                                AtomModel.ConnectedTo = ConnectedTo.Fastest;
                                var protocol = string.Empty;
                                if (Common.UserSettings.IsAutomaticProtocol)
                                {
                                    protocol = "Automatic";
                                }
                                else
                                {
                                    protocol = Common.UserSettings.SelectedProtocol.Name;
                                }

                                if (isFreemium == true && (Common.SelectedVpnUsername?.status == UserStatusCode.INACTIVE.ToString() && _countriesConnectViewModel.FastestLocation.Country.IsLocked || Common.SelectedVpnUsername?.status != UserStatusCode.INACTIVE.ToString() && _countriesConnectViewModel.FastestLocation.Country.IsLocked))
                                {
                                    Common.ShowBuyPremium();
                                    return;
                                }
                                // QuickConnect is not awaited, so the handler returns while the
                                // dial goes on.
                                _atomService.QuickConnect(protocol, Common.UserSettings.IsConnectToFallback);
                            }
                        }
                        else
                        {
                            MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                        }
                    }
                    else if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsExpiredUser)
                    {
                        MessageBoxResponse response = MessageBoxResponse.Primary;
                        // GigaNews accounts get their own expiry message. The Secondary button
                        // then asks for an account switch.
                        if (Common.IsGigaNews)
                        {
                            response = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                        }
                        else
                        {
                            response = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                        }
                        var _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                        _properties.Add("via", "connect");
                        // Billing cycle and payment gateway are added to the event only when a VPN
                        // username is selected and the value is non-empty.
                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                        {
                            _properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                        }
                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                        {
                            _properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                        }
                        _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, _properties);
                        if (response == MessageBoxResponse.Secondary)
                        {
                            await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                        }
                    }
                    else if (Common.IsDisabledUser)
                    {
                        // Choosing Chat Now opens the support page in the browser and logs a live
                        // chat event. Not Now does nothing more.
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, System.Windows.MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow, true) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vendor.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        // The inactive-account box has only OK, which opens the support page and
                        // logs the same live chat event.
                        if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vendor.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                }
                else
                {
                    MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                }
            }
            catch (Exception ex)
            {
                // On any failure the UI flags and AtomModel.IsConnecting are reset so neither the
                // screen nor a later tray connect stays in the connecting state.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                AtomModel.IsConnecting = false;
            }
        }
        /// <summary>
        /// Tray disconnect. It clears the display at once, then asks the service to disconnect. If
        /// an automatic app update is pending, it runs AutoUpdate(false) and resets the update
        /// type, so the update runs only once.
        /// </summary>
        private async void OnTrayContextMenuDisconnect_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.CurrentStatus = Resources.ConnectionStatusDisconnecting;
                ConnectionStatus.ClearStatus();
                _atomService.Disconnect(true);
                ShowSurveyMessage();
                if (AtomModel.UpdateType == UpdateType.AutoUpateApp)
                {
                    if (AtomModel.UpdateType == UpdateType.AutoUpateApp)
                    {
                        await _updateViewModel.AutoUpdate(false);
                    }
                    else
                    {
                        await _updateViewModel.AutoUpdate(true);
                    }
                    AtomModel.UpdateType = UpdateType.None;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The session rating box: a thumbs up is recorded at once; a thumbs down opens the rating
        /// dialog and counts only when the dialog is submitted. AddRecent stores the rating.
        /// </summary>
        public void ThumbsUp()
        {
            // The rating stays until the next disconnect, where AddRecent copies it onto the
            // recent entry and resets it to None.
            Common.LocationRatedType = RatedType.ThumbsUp;
            ConnectionStatus.IsSessionRate = true;
        }

        public void ThumbsDown()
        {
            // ShowDialog returns a nullable bool. Only true counts, so cancelling or closing the
            // dialog leaves the rating unchanged.
            if (IoC.Get<IWindowManager>().ShowDialog(IoC.Get<RateSessionViewModel>()) == true)
            {
                Common.LocationRatedType = RatedType.ThumbsDown;
                ConnectionStatus.IsSessionRate = true;
            }
        }

        /// <summary>
        /// Zeroes all four counters of the connected time. startDurationtimer calls this before
        /// restarting the timer.
        /// </summary>
        public void ResetConnectedTime()
        {
            ConnectionStatus.ConnectedSeconds = 0;
            ConnectionStatus.ConnectedMinutes = 0;
            ConnectionStatus.ConnectedHours = 0;
            ConnectionStatus.ConnectedDays = 0;
        }
        /// <summary>
        /// Each counter holds the whole elapsed time in its own unit, truncated, not a remainder.
        /// Example: a connect time 90 minutes ago gives 5400 seconds, 90 minutes, 1 hour and 0
        /// days.
        /// </summary>
        public void ContinueConnectedTime()
        {
            var ConnectedTime = Common.bgVpnModel.ConnectedTime;
            // The stored connect time is subtracted from DateTime.UtcNow, so it is treated as UTC.
            // A local time would shift every counter by the UTC offset.
            var TimeNow = DateTime.UtcNow;

            ConnectionStatus.ConnectedSeconds = (int)(TimeNow.Subtract(ConnectedTime).TotalSeconds);
            ConnectionStatus.ConnectedMinutes = (int)(TimeNow.Subtract(ConnectedTime).TotalMinutes);
            ConnectionStatus.ConnectedHours = (int)(TimeNow.Subtract(ConnectedTime).TotalHours);
            ConnectionStatus.ConnectedDays = (int)(TimeNow.Subtract(ConnectedTime).TotalDays);

            // Stop then Start restarts the timer from the recomputed values.
            ConnectionStatus.DurationTimer.Stop();
            ConnectionStatus.DurationTimer.Start();
        }
        /// <summary>
        /// Starts the duration count from zero for a fresh connection.
        /// </summary>
        private void startDurationtimer()
        {
            try
            {
                // The counters are zeroed before the restart, so the first tick counts from zero.
                // If DurationTimer is null the exception is caught, and the counters stay at zero.
                ResetConnectedTime();
                ConnectionStatus.DurationTimer.Stop();
                ConnectionStatus.DurationTimer.Start();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Makes the same freemium or protocol choice as the background refreshes, but runs on the
        /// calling thread, which waits on .Result for the protocol lookup.
        /// </summary>
        private void GetFastestLocation()
        {
            try
            {
                if (Common.loginReply.body.IsFreemium)
                {
                    _countriesConnectViewModel.FastestLocation = GetRecommendedLocationForFreemium();
                }
                else
                {
                    _countriesConnectViewModel.FastestLocation = _atomService.GetFastestLocationByProtocol(Common.UserSettings.SelectedProtocol.ProtocolSlug).Result;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shows the same resume or reconnect dialog as the IKS branch of StatusHandling, with the
        /// flags passed by position instead of by name, and makes the same two choices.
        /// </summary>
        private async Task CheckUtcDetected()
        {
            MessageBoxResult result = MessageBoxExtended.Show(Resources.ResumeInternetMessage, Resources.UnabletoConnectHeading, System.Windows.MessageBoxButton.YesNo, Resources.UnabletoConnectHeading, false, Resources.Resume, Resources.Reconnect, true, false, false, false, true);
            if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
            {

                MessageBoxExtended.StopTimer();
                _atomService.DisableIKS();
                var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                properties.Add("selected_interface", "UTC");

                _mixpanelService.FireEvent(MixpanelEvents.app_resume_internet_iks, AtomModel.HostingID, properties);
            }
            else
            {
                MessageBoxExtended.StopTimer();
                _atomService.RedialFromIKS();
            }
        }

        private async Task ShowKillSessionMessageYes()
        {
            // Publishing IsError false clears the banner.
            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
        }

        /// <summary>
        /// Shows the same no-internet warning banner that StatusHandling publishes while a
        /// connection is in progress.
        /// </summary>
        private async Task ShowKillError()
        {
            await _events.PublishOnUIThreadAsync(new OnErrorMessage
            {
                IsError = true,
                Heading = Resources.Warning + " ",
                Message = Resources.NoInternetConnection,
                BackgroundColor = "#FFEDBF",
                ShowCloseButton = true
            });
        }
        private async Task showErroToClose()
        {
            await _events.PublishOnUIThreadAsync(new OnErrorMessage
            {
                IsError = false
            });
        }

        /// <summary>
        /// The busy flag is set before the prompt, so StatusHandling neither opens a second prompt
        /// nor skips closing this one. On OK the loader is shown and the session on Common.ServerIp
        /// is killed. A response code of 200 logs success. Any other response hides the loader,
        /// shows an error and logs the reason. An exception shows a network error instead.
        /// </summary>
        private async Task ShowKillSessionMessage()
        {
            Common.KillMessageBoxIsBusy = true;
            var _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
            _mixpanelService.FireEvent(MixpanelEvents.app_view_kill_dedicatedip_session_popup, AtomModel.HostingID, _properties);
            // Only OK counts as Yes here, matching how the other message boxes are checked. On No
            // the busy flag stays set until a later status clears it.
            if (MessageBoxExtended.Show(Resources.KillSessionMessage, Resources.KillSessionMessageTitle, System.Windows.MessageBoxButton.YesNo, Resources.KillSessionMessageTitle, false, Resources.Yes, Resources.No) == MessageBoxResult.OK)
            {
                ShowLoader(true);
                Common.KillMessageBoxIsBusy = false;
                _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                _mixpanelService.FireEvent(MixpanelEvents.app_proceed_kill_dedicatedip_session, AtomModel.HostingID, _properties);
                try
                {
                    var ipDetails = await _dialerToServerService.KillDedicatedIpSession(Common.ServerIp);
                    if (ipDetails != null && ipDetails.header != null && ipDetails.header.response_code == 200)
                    {
                        Common.KillMessageBoxIsBusy = false;
                        _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                        _mixpanelService.FireEvent(MixpanelEvents.app_done_kill_dedicatedip_session, AtomModel.HostingID, _properties);
                    }
                    else
                    {
                        try
                        {
                            ShowLoader(false);
                            MessageBoxExtended.Show(Resources.SomethingWentWrongKillDedicatedIp, Resources.MessageBoxAlertCaption, System.Windows.MessageBoxButton.OK, Resources.MessageBoxAlertCaption, false, Resources.OK);
                        }
                        catch (Exception ex)
                        {

                        }
                        Common.KillMessageBoxIsBusy = false;
                        _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                        // The reason joins the code and message. Example: code 500 with message
                        // "busy" gives "500 busy". A null header gives a single space.
                        _properties.Add("reason", ipDetails?.header?.response_code + " " + ipDetails?.header?.message);
                        _mixpanelService.FireEvent(MixpanelEvents.app_fail_kill_dedicatedip_session, AtomModel.HostingID, _properties);
                    }
                }
                catch (Exception ex)
                {
                    Common.KillMessageBoxIsBusy = false;
                    ShowLoader(false);
                    _properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    _properties.Add("reason", "Failed: Connectivity didnt establish due to no or low internet connection.");
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_kill_dedicatedip_session, AtomModel.HostingID, _properties);
                    MessageBoxExtended.Show(Resources.NetworkError, Resources.MessageBoxAlertCaption, System.Windows.MessageBoxButton.OK, Resources.MessageBoxAlertCaption, false, Resources.OK);
                }
            }
        }

        /// <summary>
        /// Builds a banner from the in-app survey's content, button text and URL, so
        /// Common.AppSurvey and its nested body must be non-null when this runs.
        /// </summary>
        private async Task ShowSurveyMessageInternal()
        {
            await _events.PublishOnUIThreadAsync(new OnErrorMessage
            {
                IsError = true,
                Message = Common.AppSurvey.body.in_app_survey.content,
                ActionButtonText = Common.AppSurvey.body.in_app_survey.cta,
                ActionButtonUrl = Common.AppSurvey.body.in_app_survey.url,
                BackgroundColor = "#D0EDBF",
                ShowCloseButton = true
            });

        }
        /// <summary>
        /// Publishing IsError false clears the banner, as the same message does elsewhere in this
        /// class.
        /// </summary>
        private async Task CloseMessageBox()
        {
            await _events.PublishOnUIThreadAsync(new OnErrorMessage
            {
                IsError = false
            });
        }
    }
}
