using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// The quick-connect screen: one button that connects to the recommended location, cancels
    /// a connection in progress or disconnects. Its status panel is the shared ConnectionStatus.
    /// </summary>
    public class QuickConnectViewModel : PelvaTec.App.Models.ConnectionStatus
    {
        #region Globals

        private readonly IAtomService _atomService;
        private readonly ISentryService _sentryService;
        private readonly IMixpanelService _mixpanelService;
        private readonly IEventAggregator _events;
        private readonly CountriesConnectViewModel _countriesConnectViewModel;

        #endregion Globals

        #region Constructor

        public QuickConnectViewModel(IDialerToServerService dialerToServerService, IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService, Caliburn.Micro.IEventAggregator events, CountriesConnectViewModel countriesConnectViewModel, PelvaTec.App.ViewModels.ConnectionStatusViewModel connectionStatusViewModel, UpdateViewModel updateViewModel, IPortForwardingDetailsService pfDetailsService, IDashboardNotificationsService dashboardNotifications)
        {
            DisplayName = "/assets/hamburger/ic_menu_home.png";
            _atomService = atomService;
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _events = events;
            _countriesConnectViewModel = countriesConnectViewModel;
            ConnectionStatusViewModel = connectionStatusViewModel;
            CountryStatusViewModel = Caliburn.Micro.IoC.Get<CountryStatusViewModel>();
        }

        #endregion Constructor

        /// <summary>
        /// The connection status panel (status, session rating, connection details) and the
        /// connected country panel that the quick-connect screen shows.
        /// </summary>
        public ConnectionStatusViewModel ConnectionStatusViewModel { get; }

        public CountryStatusViewModel CountryStatusViewModel { get; }

        #region Overrides

        protected override void OnActivate()
        {
            // The freemium banner follows the account each time the screen shows.
            IsFreemium = Common.loginReply?.body?.IsFreemium ?? false;
            base.OnActivate();
        }

        #endregion Overrides

        #region Methods

        /// <summary>
        /// Connects to the recommended location: for a freemium account the recommended unlocked
        /// country, otherwise the fastest server the SDK finds for the protocol. Passing true
        /// marks a connection the app starts by itself (auto-connect on launch, reconnect after a
        /// protocol change): it keeps the caller's connection source and counts as a protocol
        /// change when a tunnel is already up. Locked locations and accounts without a running
        /// subscription get their prompt instead.
        /// </summary>
        public async void Connect(bool isFromAutoConnectOnLaunch)
        {
            try
            {
                IsFreemium = Common.loginReply?.body?.IsFreemium ?? false;
                LocationModel freemiumLocation = null;
                if (IsFreemium)
                {
                    // A freemium account connects only to an unlocked country.
                    if (AtomModel.Countries == null || !AtomModel.Countries.Any(c => c.IsRecommendedForFreemium || !c.IsLocked))
                    {
                        Common.ShowBuyPremium();
                        return;
                    }
                    freemiumLocation = GetRecommendedLocationForFreemium();
                    if (freemiumLocation.Country.IsLocked)
                    {
                        Common.ShowBuyPremium();
                        return;
                    }
                }

                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser)
                {
                    var locationName = freemiumLocation?.Country.Name ?? _countriesConnectViewModel.FastestLocation?.Name ?? string.Empty;
                    // Over an open tunnel the user decides whether to switch.
                    if (AtomModel.IsConnected)
                    {
                        if (!Common.ShouldStartCOC(locationName, ConnectingFrom.Quick, SelectedInterfaceScreen.Connectscreen, ConnectedTo.QuickConnect, _mixpanelService, _sentryService, isFromAutoConnectOnLaunch))
                        {
                            return;
                        }
                    }
                    if (AtomModel.IsConnecting)
                    {
                        MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert);
                        return;
                    }

                    // Raised before the first await, so a second attempt meanwhile gets the message.
                    AtomModel.IsConnecting = true;
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                    if (AtomModel.IsEnableNetworkAnalysis)
                    {
                        ShowSpeedTestProgressRingBeforeConnection = false;
                    }
                    ClearStatus();
                    await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                    if (AtomModel.IsConnected)
                    {
                        IsConnected = false;
                    }
                    CurrentStatus = Resources.ConnectionStatusConnecting;
                    IsConnecting = true;
                    Heading = string.Empty;

                    AtomModel.IsCancelled = false;
                    AtomModel.LastConnectionType = ConnectingFrom.Quick;
                    AtomModel.connectingFrom = ConnectingFrom.Quick;
                    Common.UserSettings.ConnectingFrom = ConnectingFrom.Quick.ToString();
                    // The app's own connections keep the source their caller recorded.
                    if (!isFromAutoConnectOnLaunch)
                    {
                        AtomModel.ConnectedTo = ConnectedTo.QuickConnect;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;
                        AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.Connectscreen;
                    }
                    ConnectedTo = ConnectedTo.Quick;
                    // Shown while connecting, until the service reports the location.
                    AtomModel.BeforeConnectionLocation = locationName;

                    var protocol = Common.UserSettings.IsAutomaticProtocol ? "Automatic" : Common.UserSettings.SelectedProtocol.Name;
                    if (freemiumLocation != null)
                    {
                        var country = freemiumLocation.Country;
                        await _atomService.ConnectCountry(country.CountrySlug, protocol, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, country.NasIdentifier, country.GotThumbsUp, country.GotThumbsDown, false, null, null, null, null, null);
                    }
                    else
                    {
                        _atomService.QuickConnect(protocol, Common.UserSettings.IsConnectToFallback);
                    }
                }
                else if (!Common.HasSubscription)
                {
                    ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                }
                else if (Common.IsExpiredUser)
                {
                    await ShowAccountExpiredDialog();
                }
                else if (Common.IsDisabledUser)
                {
                    if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, System.Windows.MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow, true) == System.Windows.MessageBoxResult.OK)
                    {
                        Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/", true);
                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                    }
                }
                else if (Common.IsInActiveUser)
                {
                    if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK) == System.Windows.MessageBoxResult.OK)
                    {
                        Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/", true);
                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed attempt must not leave the screen or the model connecting.
                _sentryService?.LoggingException(exception);
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
            }
        }

        /// <summary>
        /// Stops the connection in progress. If the tunnel came up anyway within a second, it is
        /// closed again.
        /// </summary>
        public async void Cancel()
        {
            try
            {
                // Repeated requests are ignored until the next connect resets the flag.
                if (!AtomModel.IsCancelled)
                {
                    IsConnecting = false;
                    IsConnected = false;
                    CurrentStatus = Resources.ConnectionStatusCancelling;
                    ClearStatus();
                    AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                    AtomModel.ConnectedTo = ConnectedTo.None;
                    ConnectedTo = ConnectedTo.None;
                    AtomModel.IsCancelled = true;

                    _atomService.Cancel();

                    await Task.Delay(1000);

                    if (AtomModel.IsConnected)
                    {
                        _atomService.Disconnect(true);
                    }
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties.Add("selected_interface", Extensions.GetEnumDescription(AtomModel.LastConnectedTo));
                    properties.Add("iks_enabled", AtomModel.IsIksEnable);
                    properties.Add("is_obfuscated_server_requested", AtomModel.isObfSupported);
                    properties.Add("is_quantum_resistant_server_requested", AtomModel.isQrSupported);
                    _mixpanelService.FireEvent(MixpanelEvents.app_cancelled, AtomModel.HostingID, properties);
                }
            }
            catch (Exception exception)
            {
                _sentryService?.LoggingException(exception);
                ClearStatus();
            }
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
        }

        /// <summary>
        /// Closes the tunnel at the user's request.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                IsConnecting = false;
                IsConnected = false;
                CurrentStatus = Resources.ConnectionStatusDisconnecting;
                ClearStatus();
                _atomService.Disconnect(true);
            }
            catch (Exception exception)
            {
                _sentryService?.LoggingException(exception);
            }
            // The model ends disconnected even when the service call throws.
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            AtomModel.ConnectedTo = ConnectedTo.None;
            ConnectedTo = ConnectedTo.None;
        }

        /// <summary>
        /// The expired-account prompt; its secondary button asks to switch the VPN account.
        /// </summary>
        private async Task ShowAccountExpiredDialog()
        {
            MessageBoxResponse response = Common.IsElteNia
                ? ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage)
                : ShowAccountExpiredMessage(Common.AccountExpiredMessage);
            Dictionary<string, object> properties = new MixpanelProperties().MixPanelPropertiesDictionary;
            properties.Add("via", "connect");
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
            {
                properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
            }
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
            {
                properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
            }
            _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, properties);
            if (response == MessageBoxResponse.Secondary)
            {
                await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
            }
        }

        #endregion Methods
    }
}
