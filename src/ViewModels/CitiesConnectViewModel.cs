/*
 * Provides the city list and the connect, disconnect and cancel actions for a view that lets the
 * user choose a VPN city. When the view loads, cities are fetched through the atom service if
 * needed, cached on the shared AtomModel and shown sorted by name. Connect first checks the
 * account state held in Common, then either starts a connection to SelectedCity or shows the
 * message for the first account problem it finds. Connection progress is shared through the static
 * ConnectionStatus and AtomModel flags, which Connect, Cancel and the exception handlers all set
 * and reset. Cancel also raises StatusChanged when a connection was already up and records an
 * analytics event.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Derives from ConnectionStatus, whose static members hold the connection state that the UI
    /// reads.
    /// </summary>
    public class CitiesConnectViewModel : ConnectionStatus
    {
        #region Globals...

        private IAtomService _atomService;
        private ISentryService _sentryService;
        private IMixpanelService _mixpanelService;

        private IEventAggregator _events;
        /// <summary>
        /// Raises a property-change notification when the whole collection is replaced, so the view
        /// rebinds to the new sorted list.
        /// </summary>
        public BindableCollection<CityModel> Cities
        {
            get => _cities;
            set
            {
                _cities = value;
                NotifyOfPropertyChange(() => Cities);
            }
        }

        private BindableCollection<CityModel> _cities = new BindableCollection<CityModel>();
        private CityModel _selectedCity;

        public CityModel SelectedCity
        {
            get => _selectedCity;
            set
            {
                _selectedCity = value;
                NotifyOfPropertyChange(() => SelectedCity);
            }
        }

        #endregion Globals...

        public CitiesConnectViewModel(IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService, IEventAggregator events)
        {
            // DisplayName holds an image resource URI instead of a text title.
            DisplayName = $"pack://application:,,,/assets/country.png";
            _atomService = atomService;
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _events = events;
        }

        #region Overrides...

        /// <summary>
        /// Declared async void so that it can override the framework hook, so any exception must be
        /// caught here or it is lost.
        /// </summary>
        protected override async void OnViewLoaded(Object view)
        {
            try
            {
                // Fetches again when the shared cache is missing or empty, or when its count
                // differs from the bound list. For example, 120 cached cities against 0 bound ones
                // causes a fresh fetch, not just a re-sort.
                if (AtomModel.Cities == null || AtomModel.Cities.Count == 0 || AtomModel.Cities.Count != Cities.Count)
                {
                    // An empty protocol string is passed, and the result replaces the shared
                    // cache.
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol(String.Empty);
                    Cities = new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Name));
                }
                else if (Cities == null || Cities.Count == 0)
                {
                    Cities = new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Name));
                }

                base.OnViewLoaded(view);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        #endregion Overrides...

        /// <summary>
        /// Connects only when the user has a subscription and is not expired, disabled or inactive.
        /// Otherwise the else-if chain shows one message for the first failing check, so a user who
        /// has no subscription and is also expired sees only the no-subscription prompt.
        /// </summary>
        public async System.Threading.Tasks.Task Connect()
        {
            try
            {
                if ((Common.HasSubscription == true) && (Common.IsExpiredUser == false) && (Common.IsDisabledUser == false) && (Common.IsInActiveUser == false))
                {
                    if (SelectedCity == null)
                    {
                        // Puts a prompt in the status text instead of connecting when no city has
                        // been chosen.
                        ConnectionStatus.CurrentStatus = Resources.SelectCity;
                        return;
                    }

                    ConnectionStatus.ClearStatus();

                    // Publishes a non-error message before connecting, so any error shown earlier
                    // is cleared.
                    await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                    // Resets the UI's connected flag, so a reconnect from a live session shows as
                    // connecting rather than connected.
                    if (AtomModel.IsConnected)
                        ConnectionStatus.IsConnected = false;

                    ConnectionStatus.CurrentStatus = Resources.ConnectionStatusConnecting;
                    ConnectionStatus.IsConnecting = true;
                    ConnectionStatus.Heading = String.Empty;

                    // Sets IsConnecting and clears IsCancelled on the shared model before the
                    // service call, so a later Cancel can mark this attempt as cancelled.
                    AtomModel.IsConnecting = true;
                    AtomModel.IsCancelled = false;

                    String protocol = System.String.Empty;

                    // Either sends the literal "Automatic" or the name of the protocol the user
                    // picked in settings.
                    if (Common.UserSettings.IsAutomaticProtocol)
                    {
                        protocol = "Automatic";
                    }
                    else
                    {
                        protocol = Common.UserSettings.SelectedProtocol.Name;
                    }

                    await _atomService.ConnectCity(SelectedCity.Name, protocol, Common.UserSettings.IsConnectToFallback);
                }
                else
                {
                    if (Common.HasSubscription == false)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsExpiredUser == true)
                    {
                        // Defaults to Primary, so only an explicit Secondary choice in the dialog
                        // leads to the switch-account request.
                        MessageBoxResponse messageBoxResponse = MessageBoxResponse.Primary;

                        if (Common.IsGigaNews)
                        {
                            messageBoxResponse = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                        }
                        else
                        {
                            messageBoxResponse = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                        }

                        // Builds the analytics payload from the common property set and adds the
                        // billing cycle and payment gateway only when the selected account has
                        // non-empty values for them.
                        Dictionary<System.String, System.Object> props = new MixpanelProperties().MixPanelPropertiesDictionary;
                        props.Add("via", "connect");
                        if (Common.SelectedVpnUsername != null && !String.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                        {
                            props.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                        }
                        if (Common.SelectedVpnUsername != null && !String.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                        {
                            props.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                        }
                        _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, props);

                        if (messageBoxResponse == MessageBoxResponse.Secondary)
                        {
                            await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                        }
                    }
                    else if (Common.IsDisabledUser == true)
                    {
                        var xResult = MessageBoxExtended.Show(
                            Resources.AccountDisabledMessage,
                            Resources.AccountDisabled,
                            MessageBoxButton.YesNo,
                            Resources.PelvaTecAlert,
                            false,
                            Resources.ChatNow,
                            Resources.NotNow,
                            true);

                        // Opens the support page and logs the live-chat event only when the dialog
                        // returns OK.
                        if (xResult == System.Windows.MessageBoxResult.OK)
                        {
                            PelvaTec.App.Helper.BrowserHelper.OpenBrowser(string.Empty, "https://support.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                    else if (Common.IsInActiveUser == true)
                    {
                        var xResult = MessageBoxExtended.Show(
                            Resources.AccountInActiveMessage,
                            Resources.AccountInActive,
                            MessageBoxButton.OK,
                            Resources.PelvaTecAlert,
                            false,
                            Resources.OK,
                            String.Empty,
                            true);

                        if (xResult == System.Windows.MessageBoxResult.OK)
                        {
                            PelvaTec.App.Helper.BrowserHelper.OpenBrowser(string.Empty, "https://support.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears both the UI and shared connecting flags, so a failed attempt does not
                // leave the view stuck in the connecting state.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnecting = false;
                _sentryService.LoggingException(ex);
            }
        }

        #region StatusChanged Event...

        /// <summary>
        /// Raised only from Cancel, to report a dropped connection after a cancel that came too
        /// late.
        /// </summary>
        public event PelvaTec.Service.Helper.EventHandlers.CustomStatusEvent StatusChanged;

        #endregion StatusChanged Event...

        public void Disconnect()
        {
            try
            {
                // Marks the UI as busy and blanks the status text while the service disconnects.
                ConnectionStatus.IsConnecting = true;
                ConnectionStatus.CurrentStatus = String.Empty;
                _atomService.Disconnect(true);
            }
            catch (Exception ex)
            {
            }
        }

        public void Cancel()
        {
            try
            {
                // Saves the current interface before it is replaced with SplashActivity, so the
                // analytics event below reports where the user was when they cancelled.
                AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                AtomModel.ConnectedTo = ConnectedTo.SplashActivity;

                ConnectionStatus.ConnectedTo = ConnectedTo.SplashActivity;
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.CurrentStatus = String.Empty;

                ConnectionStatus.ClearStatus();

                _atomService.Cancel();

                // IsCancelled is set after the service cancel call.
                AtomModel.IsCancelled = true;

                // Waits one second before checking IsConnected, so a connection that finished
                // during the cancel can still be seen and torn down.
                Thread.Sleep(1000);

                if (AtomModel.IsConnected == true)
                {
                    // A connection that completed despite the cancel is disconnected, and
                    // listeners get a ConnectionDrop status with empty country and IP.
                    _atomService.Disconnect(true);

                    var statusModel = new StatusModel();
                    statusModel.StatusString = Resources.ConnectionStatusDisconnected;
                    statusModel.CurrentStatus = Entity.Enums.CurrentStatus.ConnectionDrop;
                    statusModel.Country = string.Empty;
                    statusModel.Ip = string.Empty;
                    StatusChanged?.Invoke(statusModel);
                }

                Dictionary<String, Object> props = new Dictionary<String, Object>();
                props.Add("selected_interface", Extensions.GetEnumDescription(AtomModel.LastConnectedTo));
                props.Add("iks_enabled", AtomModel.IsIksEnable);
                props.Add("is_obfuscated_server_requested", AtomModel.isObfSupported);
                props.Add("is_quantum_resistant_server_requested", AtomModel.isQrSupported);
                _mixpanelService.FireEvent(MixpanelEvents.app_cancelled, AtomModel.HostingID, props);
            }
            catch (Exception ex)
            {
            }

            // Runs after the try/catch whether or not it threw, so the shared model always ends up
            // neither connected nor connecting.
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
        }
    }
}
