/*
 * Drives the main signed-in window: it holds a fixed list of screens, activates one at a time, and
 * moves between them on menu clicks and event-aggregator messages. Other code steers it mostly by
 * publishing messages. The Handle overloads turn these into screen changes, loader flags, banner
 * text or connection attempts. A failed connection opens a troubleshoot panel: TroubleShoot
 * queries the server and sets a result flag, and the panel's title, text and primary button are
 * derived from that flag. Deep links, auto-connect after launch and tray recent-location clicks
 * all end in the connect methods of the quick-connect and countries screens.
 */
using Sentry;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelvaTec.App.Extension;
using PelvaTec.App.Handlers;
using PelvaTec.App.Helper;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Service.Helper;
using PelvaTec.SpeedTest;
using PelvaTec.ThirdPartyInstallerLauncher;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;
using Forms = System.Windows.Forms;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Dashboard conductor. MainItems holds the screens and only one is active at a time. The
    /// screen shown is ActiveItem; CustomSelectedItemIndex and CustomSelectedOptionsItemIndex
    /// mark it in the menus. The class also owns the error banner and the troubleshoot panel (the
    /// UTC properties) and reacts to many event-aggregator messages.
    /// </summary>
    public class DashboardViewModel : Conductor<object>.Collection.OneActive, IHandle<OnLoginAttemptMessage>, IHandle<OnErrorMessage>, IHandle<OnShowLoader>, IHandle<OnShowSwitchAccountLoader>, IHandle<OnShowFetchingUserNamesLoader>, IHandle<OnShowInitializingSdkLoader>, IHandle<NavigateToRequest>, IHandle<ConnectionRequest>, IHandle<NotificationMarkReadRequest>, IHandle<NotificationDeleteRequest>, IHandle<OnUserSwitchedRequest>, IHandle<OnPurchaseAddon>, IHandle<OnAutoConnecAfterAppLaunch>, IHandle<OnShowSubscribePremium>, IHandle<OnBack>
    {
        #region locals

        /// <summary>
        /// Used here to fetch protocols, countries and cities, and to disconnect on logout.
        /// </summary>
        private IAtomService _atomService;
        private IDialerToServerService _dialerToServerService;
        /// <summary>
        /// This instance subscribes through _eventAggregator; _events is injected separately with
        /// the same interface type and is used for most publishing.
        /// </summary>
        private IEventAggregator _eventAggregator;
        public CountriesConnectViewModel CountriesConnectViewModel { get; set; }
        public QuickConnectViewModel QuickConnectViewModel { get; }
        private ISentryService _sentryService;
        private IMixpanelService _mixpanelService;
        private IAddonPurchaseEngine _addonPurchaseEngine;
        /// <summary>
        /// The injected countries screen, called by the deep-link and auto-connect paths;
        /// MainItems[1] holds the instance the constructor gets from IoC.Get.
        /// </summary>
        private CountriesConnectViewModel _countriesConnectViewModel;
        /// <summary>
        /// The injected settings screen, which receives the protocol a deep link asks for;
        /// MainItems[6] is the instance from IoC.Get.
        /// </summary>
        private SettingsViewModel _settingsViewModel;
        private IEventAggregator _events;
        /// <summary>
        /// Static, so shared by every instance. OnActivate stores the most recently activated
        /// dashboard here. The connection and add-on handlers act only on that instance, so an
        /// older dashboard that is still subscribed does not act on the same message.
        /// </summary>
        private static DashboardViewModel _lastDashboardViewModelInstance;
        /// <summary>
        /// Supplies IsHidePopupsForDeepLinkActions, which the deep-link connect helpers raise
        /// before a protocol-changing connect and lower after it.
        /// </summary>
        private ICommonProperties _commonProperties;
        /// <summary>
        /// Set at the start of AutoConnectAfterLaunch; OnViewLoaded checks it so it does not start
        /// the auto-connect sequence a second time.
        /// </summary>
        private bool _hasAutoConnected;
        #endregion

        #region constructor

        /// <summary>
        /// Builds every screen once; the order of MainItems and OptionItems stays fixed for the
        /// life of the instance.
        /// </summary>
        public DashboardViewModel(QuickConnectViewModel quickConnectViewModel,
            CountriesConnectViewModel countriesConnectViewModel,
            SettingsViewModel settingsViewModel,
            IEventAggregator eventAggregator,
            IDialerToServerService dialerToServerService,
            IAtomService atomService, IMixpanelService mixpanelService, ISentryService sentryService, IEventAggregator events, ISettingsProvider settings, IAddonPurchaseEngine addonPurchaseEngine, ICommonProperties commonProperties)
        {
            _atomService = atomService;
            _eventAggregator = eventAggregator;
            _sentryService = sentryService;            
            _dialerToServerService = dialerToServerService;
            _mixpanelService = mixpanelService;
            _countriesConnectViewModel = countriesConnectViewModel;
            QuickConnectViewModel = quickConnectViewModel;
            _settingsViewModel = settingsViewModel;
            _events = events;
            Settings = settings;
            _addonPurchaseEngine = addonPurchaseEngine;
            _commonProperties = commonProperties;
            // Messages published on this aggregator reach the Handle overloads of this instance.
            _eventAggregator.Subscribe(this);
            this.CountriesConnectViewModel =
                IoC.Get<CountriesConnectViewModel>();
            // Other code relies on these positions. Home, IsShowMenuButton and the dashboard login
            // message treat index 0 as the home screen. TryLocation and RedirectToLocation use
            // index 1 as the location list.
            MainItems = new BindableCollection<object>();
            MainItems.Add(QuickConnectViewModel); // 0
            MainItems.Add(this.CountriesConnectViewModel); // 1

            MainItems.Add(IoC.Get<ChannelsViewModel>()); // 2

            MainItems.Add(IoC.Get<FenlatecDevicesViewModel>()); // 3

            MainItems.Add(IoC.Get<SupportViewModel>()); // 4

            MainItems.Add(IoC.Get<ProfileViewModel>()); // 5

            MainItems.Add(IoC.Get<SettingsViewModel>()); // 6

            MainItems.Add(IoC.Get<AboutSettingsViewModel>()); // 7

            MainItems.Add(IoC.Get<CitiesConnectViewModel>()); // 8

            // The notifications screen becomes option item 0. Handle(NavigateToRequest) searches
            // OptionItems before MainItems, so a request for one of these four screen types never
            // reaches the main list.
            NotificationsService = IoC.Get<INotificationsService>();
            NotificationsViewModel = IoC.Get<NotificationsViewModel>();
            OptionItems = new BindableCollection<object> { NotificationsViewModel, IoC.Get<ReferAFriendViewModel>(), IoC.Get<MemberLinksViewModel>(), IoC.Get<PasswordManagerAddOnViewModel>() };
            FlyoutConnectionDetails = IoC.Get<FlyoutConnectionDetailsViewModel>();

        }

        /// <summary>
        /// Handles the unread-count event of the notifications service; OnViewLoaded attaches it.
        /// </summary>
        private void NotificationsService_NotificationsUnreadCountChanged(int unreadCount)
        {
            // Invoke blocks and runs the lambda on the WPF UI thread, so the bound property is
            // written there whatever thread raised the event.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // A count of 3 becomes "3"; a count of zero or below becomes an empty string, not
                // "0".
                string tempUnreadCounter = unreadCount > 0 ? unreadCount.ToString() : string.Empty;

                // Compares first, so a repeated count leaves the property untouched.
                if (tempUnreadCounter != NotificationsViewModel.UnreadNotificationCount)
                {
                    NotificationsViewModel.UnreadNotificationCount = tempUnreadCounter;
                }
            });
        }

        #endregion

        #region Custom Properties

        /// <summary>
        /// Index into MainItems of the screen the main menu marks; 0 is the home screen.
        /// </summary>
        private int _customSelectedItemIndex;
        public int CustomSelectedItemIndex
        {
            get
            {
                return _customSelectedItemIndex;
            }
            set
            {
                _customSelectedItemIndex = value;
                NotifyOfPropertyChange(() => CustomSelectedItemIndex);
                // Both header-button properties are derived from this index, so they are refreshed
                // with it.
                NotifyOfPropertyChange(() => IsShowMenuButton);
                NotifyOfPropertyChange(() => IsShowBackButton);
            }
        }

        /// <summary>
        /// Index into OptionItems. The settings redirect methods set it to -1, meaning no option
        /// item is marked, when they move to a main screen.
        /// </summary>
        private int _customSelectedOptionsItemIndex = -1;
        public int CustomSelectedOptionsItemIndex
        {
            get
            {
                return _customSelectedOptionsItemIndex;
            }
            set
            {
                _customSelectedOptionsItemIndex = value;
                NotifyOfPropertyChange(() => CustomSelectedOptionsItemIndex);
            }
        }

        /// <summary>
        /// Menu click handler. Every item other than the one whose DisplayName is the literal
        /// "ic_password_manager" is simply activated. That item starts an add-on flow instead and
        /// is not activated here.
        /// </summary>
        public void Change(ItemClickEventArgs eventArgs)
        {
            if (((ConnectionStatus)eventArgs.ClickedItem).DisplayName != "ic_password_manager")
            {
                ActivateItem(eventArgs.ClickedItem);
            }
            else
            {
                // A user without the add-on subscription gets an analytics event marked as popup
                // shown, followed by the purchase dialog.
                if (!Common.IsPwmSubscribed)
                {
                    SendPwmAddonDetailMixpanelEvent(true);
                    ShowGetPwmScreen();
                }
                else
                {
                    SendPwmAddonDetailMixpanelEvent(false);

                    //Check User Account Status
                    if (Common.IsExpiredUser || Common.IsDisabledUser || Common.IsInActiveUser)
                    {
                        // The account checks run in a fixed priority: expired, then disabled, then
                        // inactive. An account flagged both expired and disabled gets only the
                        // expired flow. The consent dialog below runs only when none of the three
                        // flags is set.
                        if (Common.IsExpiredUser)
                        {
                            ExecuteExpiredUserFlow();
                        }
                        else if (Common.IsDisabledUser)
                        {
                            ExecuteDisableUserFlow();
                        }
                        else if (Common.IsInActiveUser)
                        {
                            ExecuteInactiveUserFlow();
                        }
                    }
                    else
                    {
                        // The OK result belongs to the button labelled with the Continue text.
                        // Only that answer opens the browser, on the link built by
                        // Common.GenerateLink.
                        if (MessageBoxExtended.Show(Properties.Resources.PwmOpenWebAppConsent, Properties.Resources.ProceedtoPureKeep, MessageBoxButton.YesNo, buttonOkayText: Properties.Resources.Continue, buttonCancelText: Properties.Resources.Cancel) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnplatform.example/applinks/pwm-webapp?email=_user_email_"));
                        }
                        // Whatever the answer, the dashboard then returns to the tab stored in
                        // AtomModel.ActiveTab. RedirectToLastActiveTab publishes with
                        // PublishOnUIThread, so calling it from a pool thread still activates the
                        // screen on the UI thread.
                        Task.Run(async () =>
                        {
                            RedirectToLastActiveTab();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// async void, so callers such as Change go on without waiting for the dialog to close.
        /// </summary>
        private async void ExecuteExpiredUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                // Common.IsElteNia chooses which dialog variant is shown; both return a
                // MessageBoxResponse.
                MessageBoxResponse response = MessageBoxResponse.Primary;
                if (Common.IsElteNia)
                {
                    response = QuickConnectViewModel.ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                }
                else
                {
                    response = QuickConnectViewModel.ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                }
                // Starts from the common analytics properties and adds "via". The selected VPN
                // username adds its billing cycle and payment gateway, each only when it is
                // present and non-empty.
                Dictionary<string, object> mixpanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;


                //Send Event to Mixpanel
                mixpanelPropertiesDictionary.Add("via", "connect");
                if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                {
                    mixpanelPropertiesDictionary.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                }

                if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                {
                    mixpanelPropertiesDictionary.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                }
                _mixpanelService.FireEvent(Service.MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, mixpanelPropertiesDictionary);
                //End Mixpanel Event
                if (response == MessageBoxResponse.Secondary)
                {
                    // Only the Secondary answer publishes OnShowSwitchAccountRequest; any other
                    // answer ends the flow after the analytics event.
                    await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountRequest());
                }
            });
        }

        /// <summary>
        /// For a disabled account, OK (shown as the chat button) opens the support page and records
        /// a live-chat route event; the other button does nothing.
        /// </summary>
        private async void ExecuteDisableUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                if (MessageBoxExtended.Show(Properties.Resources.AccountDisabledMessage, Properties.Resources.AccountDisabled, MessageBoxButton.YesNo, Properties.Resources.PelvaTecAlert, buttonOkayText: Properties.Resources.ChatNow, buttonCancelText: Properties.Resources.NotNow) == MessageBoxResult.OK)
                {
                    BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
                    _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                }
            });
        }

        /// <summary>
        /// An inactive account gets a dialog whose only button is OK; that result opens the support
        /// page and records the live-chat route event.
        /// </summary>
        private async void ExecuteInactiveUserFlow()
        {
            await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                if (MessageBoxExtended.Show(Properties.Resources.AccountInActiveMessage, Properties.Resources.AccountInActive, MessageBoxButton.OK, Properties.Resources.PelvaTecAlert, buttonOkayText: Properties.Resources.OK, buttonCancelText: string.Empty) == MessageBoxResult.OK)
                {
                    BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
                    _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                }
            });
        }
        /// <summary>
        /// Shows the add-on purchase screen as a modal window. The overlay is requested before the
        /// window opens and cleared after it closes.
        /// </summary>
        private void ShowGetPwmScreen()
        {
            var passwordManagerAddOnViewModel = IoC.Get<PasswordManagerAddOnViewModel>();
            _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = true });
            // ShowDialog returns only when the window closes, so the redirect and the overlay-off
            // message below run after the user dismisses it.
            var windowManager = new WindowManager();
            dynamic settings = new ExpandoObject();
            settings.ShowInTaskbar = false;           
            settings.WindowStyle = WindowStyle.None;
            settings.Title = App.AppName;
            // Equal minimum and maximum sizes fix the window at 550 by 565.
            settings.MaxWidth = 550;
            settings.MaxHeight = 565;
            settings.MinWidth = 550;
            settings.MinHeight = 565;
            windowManager.ShowDialog(passwordManagerAddOnViewModel, settings: settings);
            Task.Run(async () =>
            {
                RedirectToLastActiveTab();
            });
            _events.PublishOnUIThreadAsync(new OnShowOverlay { ShowOverlayScreen = false });
        }
        /// <summary>
        /// IsPopUpShown records whether the purchase dialog followed, which is true for users
        /// without the add-on. The active tab is sent as its enum name.
        /// </summary>
        private void SendPwmAddonDetailMixpanelEvent(bool IsPopUpShown = false)
        {
            var mixpanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            //Send Event to Mixpanel
            mixpanelPropertiesDictionary.Add("addon", "pure_keep");
            mixpanelPropertiesDictionary.Add("selected_interface", "Menu button");
            mixpanelPropertiesDictionary.Add("is_popup_shown", IsPopUpShown);
            mixpanelPropertiesDictionary.Add("selected_interface_screen", AtomModel.ActiveTab.ToString());
            _mixpanelService.FireEvent(Service.MixpanelEvents.app_click_addon_details, AtomModel.HostingID, mixpanelPropertiesDictionary);
        }

        /// <summary>
        /// Maps AtomModel.ActiveTab to a screen type and asks for navigation through a
        /// NavigateToRequest. A tab value without a case leaves the screen unchanged, and so does a
        /// type that no screen in OptionItems or MainItems is an instance of.
        /// </summary>
        private void RedirectToLastActiveTab()
        {
            switch (AtomModel.ActiveTab)
            {
                case TabScreen.ConnectSideBarItem:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(QuickConnectViewModel) });
                    }
                    break;

                case TabScreen.Location:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(CountriesConnectViewModel) });
                    }
                    break;

                case TabScreen.Support:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(SupportViewModel) });
                    }
                    break;

                case TabScreen.ReferAFriend:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(ReferAFriendViewModel) });
                    }
                    break;

                case TabScreen.Profile:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(ProfileViewModel) });
                    }
                    break;

                case TabScreen.Settings:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(SettingsViewModel) });
                    }
                    break;

                case TabScreen.Devices:
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(DevicesViewModel) });
                    }
                    break;
            }
        }


        /// <summary>
        /// Secondary screens reached from the options menu; CustomSelectedOptionsItemIndex points
        /// into this list.
        /// </summary>
        public IObservableCollection<object> OptionItems { get; private set; }

        /// <summary>
        /// Primary screens in the fixed order set by the constructor; several methods address them
        /// by index.
        /// </summary>
        public IObservableCollection<object> MainItems { get; private set; }

        /// <summary>
        /// Error banner visibility. Each OnErrorMessage overwrites it together with Message,
        /// Heading, ActionButtonText, ActionButtonUrl, BackgroundColor, ShowCloseButton, Action and
        /// Code.
        /// </summary>
        private bool _isError;
        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        /// <summary>
        /// Each loader flag is copied from its own message handler, with two exceptions.
        /// ShowInitializingSdkLoader is cleared by HandleAtomSDKInitialization.
        /// ShowLoaderForAtomInstallation belongs to InstallPureApp and actioncta.
        /// </summary>
        private bool _showLoader;
        public bool ShowLoader
        {
            get { return _showLoader; }
            set
            {
                _showLoader = value;
                NotifyOfPropertyChange(() => ShowLoader);
            }
        }

        private bool _ShowSwitchAccountLoader;
        public bool ShowSwitchAccountLoader
        {
            get { return _ShowSwitchAccountLoader; }
            set
            {
                _ShowSwitchAccountLoader = value;
                NotifyOfPropertyChange(() => ShowSwitchAccountLoader);
            }
        }


        private bool _ShowFetchingUserNamesLoader;
        public bool ShowFetchingUserNamesLoader
        {
            get { return _ShowFetchingUserNamesLoader; }
            set
            {
                _ShowFetchingUserNamesLoader = value;
                NotifyOfPropertyChange(() => ShowFetchingUserNamesLoader);
            }
        }

        /// <summary>
        /// Starts true, so the initializing loader shows from the first render until
        /// HandleAtomSDKInitialization clears it.
        /// </summary>
        private bool _ShowInitializingSdkLoader = true;
        public bool ShowInitializingSdkLoader
        {
            get { return _ShowInitializingSdkLoader; }
            set
            {
                _ShowInitializingSdkLoader = value;
                NotifyOfPropertyChange(() => ShowInitializingSdkLoader);
            }
        }
        private bool _ShowLoaderForAtomInstallation;
        public bool ShowLoaderForAtomInstallation
        {
            get { return _ShowLoaderForAtomInstallation; }
            set
            {
                _ShowLoaderForAtomInstallation = value;
                NotifyOfPropertyChange(() => ShowLoaderForAtomInstallation);
            }
        }
        private bool _ShowOverlay;
        public bool ShowOverlay
        {
            get { return _ShowOverlay; }
            set
            {
                _ShowOverlay = value;
                NotifyOfPropertyChange(() => ShowOverlay);
            }
        }
        private string _backgroundColor;
        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                NotifyOfPropertyChange(() => BackgroundColor);
            }
        }

        private bool _showCloseButton;
        public bool ShowCloseButton
        {
            get { return _showCloseButton; }
            set
            {
                _showCloseButton = value;
                NotifyOfPropertyChange(() => ShowCloseButton);
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private string _heading;
        public string Heading
        {
            get { return _heading; }
            set
            {
                _heading = value;
                NotifyOfPropertyChange(() => Heading);
            }
        }

        private string _actionButtonText;
        public string ActionButtonText
        {
            get { return _actionButtonText; }
            set
            {
                _actionButtonText = value;
                NotifyOfPropertyChange(() => ActionButtonText);
            }
        }

        private string _actionButtonUrl;
        public string ActionButtonUrl
        {
            get { return _actionButtonUrl; }
            set
            {
                _actionButtonUrl = value;
                NotifyOfPropertyChange(() => ActionButtonUrl);
            }
        }

        /// <summary>
        /// Holds the name of the banner action; actioncta compares it with enum-derived strings to
        /// decide what the action button does.
        /// </summary>
        private string _action;
        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                NotifyOfPropertyChange(() => Action);
            }
        }

        /// <summary>
        /// Error code from the banner message; TroubleShoot handles the value 5059 on its own path.
        /// </summary>
        private int _code;
        public int Code
        {
            get { return _code; }
            set
            {
                _code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        /// <summary>
        /// Starts true. A failed SDK initialization turns these buttons off and the
        /// dependencies-missing buttons on.
        /// </summary>
        private bool _isShowUtcButtons = true;
        public bool IsShowUtcButtons
        {
            get { return _isShowUtcButtons; }
            set
            {
                _isShowUtcButtons = value;
                NotifyOfPropertyChange(() => IsShowUtcButtons);
            }
        }

        private bool _isShowDependenciesMissingButtons;
        public bool IsShowDependenciesMissingButtons
        {
            get { return _isShowDependenciesMissingButtons; }
            set
            {
                _isShowDependenciesMissingButtons = value;
                NotifyOfPropertyChange(() => IsShowDependenciesMissingButtons);
            }
        }

        /// <summary>
        /// Opening or closing the side menu refreshes both header-button properties as well.
        /// </summary>
        private bool _isMenuOpen;
        public bool IsMenuOpen
        {
            get { return _isMenuOpen; }
            set
            {
                _isMenuOpen = value;
                NotifyOfPropertyChange(() => IsMenuOpen);
                NotifyOfPropertyChange(() => IsShowMenuButton);
                NotifyOfPropertyChange(() => IsShowBackButton);
            }
        }

        /// <summary>
        /// True only on the home screen (index 0) while the menu is closed. IsShowBackButton is the
        /// opposite for every other index, and both are false while the menu is open. At index 2
        /// with the menu closed, only the back button shows.
        /// </summary>
        public bool IsShowMenuButton
        {
            get

            {
                return CustomSelectedItemIndex == 0 && !IsMenuOpen;
            }
        }

        public bool IsShowBackButton
        {
            get
            {
                return CustomSelectedItemIndex != 0 && !IsMenuOpen;
            }
        }

        public void OpenButton()
        {
            IsMenuOpen = true;
        }

        public void CloseButton()
        {
            IsMenuOpen = false;
        }

        /// <summary>
        /// Records this instance as the most recently activated dashboard before the base
        /// activation runs.
        /// </summary>
        protected override void OnActivate()
        {
            _lastDashboardViewModelInstance = this;
            base.OnActivate();
        }

        /// <summary>
        /// Runs when the view has loaded. The notification handlers are attached before
        /// SetupRealtimeData starts the notifications service. The home screen is activated before
        /// the SDK and auto-connect work. The grace-period prompt comes last. Any exception ends
        /// the sequence without a message.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);
                if (NotificationsService != null)
                {
                    NotificationsService.NotificationsUnreadCountChanged += NotificationsService_NotificationsUnreadCountChanged;
                    // Common receives a new lifecycle handler and this dashboard's notification UI
                    // handler, so code outside this class reaches notifications through Common.
                    Common.NotificationLifecycleHandler = new NotificationLifecycleHandler(_events, IoC.Get<IMixpanelService>(), new NotificationDelegates(IoC.Get<IEventAggregator>()));
                    Common.NotificationUIHandler = NotificationsViewModel.NotificationUIHandler;
                }
                // Starts background realtime subscriptions; it returns at once for users without a
                // subscription.
                SetupRealtimeData();
                // This class's own OnLoginAttemptMessage handler reacts only to its ShowDashboard,
                // ShowProtocol, ShowSettings, ShowSplitTunneling and OpenMenu flags, so a message
                // with only IsCenter set causes no navigation here.
                await _eventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { IsCenter = true });
                var instance = IoC.Get<ConnectionStatusViewModel>();

                ActivateItem(MainItems[0]);
                // When Common says the initializing loader is already off, the SDK state is
                // applied now. Otherwise it is applied when OnShowInitializingSdkLoader arrives.
                if (!Common.IsShowInitializingSdkLoader)
                {
                    HandleAtomSDKInitialization();
                }
                // The SDK may have finished initializing before this dashboard subscribed.
                if (AtomModel.ISSDKInitialized && !_hasAutoConnected)
                {
                    await AutoConnectAfterLaunch();
                }
                // A null profile or body counts as no grace period. For a grace-period account the
                // prompt is logged and shown. On acceptance the payment page opens unless the app
                // is exiting, and a click event follows.
                if (AtomModel.Profile?.body?.GracePeriod ?? false)
                {
                    try
                    {
                        Dictionary<string, object> gracePeriodProperties = GetPaymentGatewayMixpanelProperties(AtomModel.Profile);
                        SendMixpanelEvent(Service.MixpanelEvents.app_view_grace_period_popup, gracePeriodProperties);
                        // Other dialogs here report their primary button as OK, so both OK and Yes
                        // count as acceptance.
                        MessageBoxResult result = MessageBoxExtended.Show(Properties.Resources.GracePeriodPopupDescription, Properties.Resources.GracePeriodPopupTitle, MessageBoxButton.YesNo, Properties.Resources.PelvaTecAlert, true, Properties.Resources.GracePeriodPrimaryButton, Properties.Resources.GracePeriodSecondaryButton);
                        if (result == MessageBoxResult.OK || result == MessageBoxResult.Yes)
                        {
                            if (!Common.AppIsExiting)
                            {
                                if (Common.IsElteNia)
                                {
                                    BrowserHelper.OpenBrowser(string.Empty, "https://www.newsservice.example/");
                                }
                                else
                                {
                                    BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnplatform.example/applinks/update-payment-info?_username__uuid__token_"));
                                }
                                SendMixpanelEvent(Service.MixpanelEvents.app_click_grace_period_popup, gracePeriodProperties);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler for the banner's action button; Action chooses the behaviour. An empty Action
        /// just opens ActionButtonUrl. Every non-empty Action except the purchase link, whether or
        /// not it matches a branch, ends with an app_start_troubleshoot event carrying the action
        /// name and a disconnected state.
        /// </summary>
        public async void actioncta()
        {
            try
            {
                if (!string.IsNullOrEmpty(Action))
                {
                    // The purchase-link action is compared with the enum name itself; the other
                    // actions are compared through Common.GetStringForActionEnum.
                    if (Action == NonTroubleshootAction.VpnLink.ToString())
                    {
                        BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnapp.example/vpn/"));
                        _mixpanelService.SendClickPurchasePopup(Common.loginReply?.body?.Email, PurchasePopupVia.login);
                        return;
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.SettingsLocation))
                    {
                        // Setting IsShowUTC opens the troubleshoot panel, and its setter starts
                        // TroubleShoot. The tray items stay disabled until ClearUTC enables them
                        // again.
                        IsShowUTC = true;
                        Common.DisableTrayItems();
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.Link))
                    {
                        // A link action opens the page, then hides the banner and drops the stored
                        // UTC error.
                        BrowserHelper.OpenBrowser(string.Empty, ActionButtonUrl);
                        IsError = false;
                        Common.UtcError = null;
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.AccountSecurity))
                    {
                        _events?.PublishOnUIThread(new OnNavigateToUrl() { UrlName = "urlmemberarea" });
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.NavigateLocationEnum))
                    {
                        _events?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(CountriesConnectViewModel) });
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.NavigateConnectEnum))
                    {
                        // The connect-navigation action opens the protocol tab of the settings
                        // screen.
                        RedirectToProtocol();
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.Logout))
                    {
                        _events?.PublishOnUIThread(new OnLogoutAttemptMessage { IsLogoutUser = true });
                    }
                    else if (Action == Common.GetStringForActionEnum(Entity.Enums.Action.InstallPureApp))
                    {
                        // Awaited, so an exception from the reinstall reaches the catch below,
                        // which lowers the installation loader.
                        await InstallPureApp();
                    }
                    // Keys are added to a copy, so Common.MixPanelPropertiesDictionary itself is
                    // unchanged.
                    Dictionary<string, object> props = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
                    props.Add("vpn_state", "disconnected");
                    props.Add("action", Action);
                    _mixpanelService.FireEvent(Service.MixpanelEvents.app_start_troubleshoot, AtomModel.HostingID, props);
                }
                else
                {
                    BrowserHelper.OpenBrowser(string.Empty, ActionButtonUrl);
                }
            }
            catch (Exception ex)
            {
                ShowLoaderForAtomInstallation = false;
            }

        }
        /// <summary>
        /// Closes the top banner. The cancel event is logged only when an action was on offer. An
        /// empty OnErrorMessage is then published, and this instance's own handler receives it and
        /// overwrites every banner field.
        /// </summary>
        public async void closetopbanner()
        {
            try
            {
                if (!string.IsNullOrEmpty(Action))
                {
                    Dictionary<string, object> props = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
                    props.Add("source", "topbar");
                    _mixpanelService.FireEvent(Service.MixpanelEvents.app_cancel_troubleshoot, AtomModel.HostingID, props);
                }
                // Stored in AtomModel so other code can tell that the user dismissed the banner;
                // LogoutUtc resets it.
                AtomModel.IsBannerManuallyClosed = true;
                await _eventAggregator.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false, ShowCloseButton = false });
                Common.UtcError = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The first true flag wins, checked in the order below; a message with none of them set
        /// changes nothing.
        /// </summary>
        public void Handle(OnLoginAttemptMessage message)
        {
            try
            {
                if (message.ShowDashboard)
                {
                    // Setting index 0 with the activation makes the menu mark home and the header
                    // show the menu button.
                    CustomSelectedItemIndex = 0;
                    // With closePrevious false, Caliburn deactivates the current screen without
                    // closing it, so it stays in the conductor's Items.
                    ChangeActiveItem(MainItems[0], closePrevious: false);
                }
                else if (message.ShowProtocol)
                {
                    RedirectToProtocol();
                }
                else if (message.ShowSettings)
                {
                    RedirectToSettings();
                }
                else if (message.ShowSplitTunneling)
                {
                    RedirectToSplit();
                }
                else if (message.OpenMenu)
                {
                    OpenButton();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Every field is replaced, so a message leaves no earlier values behind.
        /// </summary>
        public void Handle(OnErrorMessage message)
        {
            try
            {
                IsError = message.IsError;
                Message = message.Message;
                Heading = message.Heading;
                ActionButtonText = message.ActionButtonText;
                ActionButtonUrl = message.ActionButtonUrl;
                BackgroundColor = message.BackgroundColor;
                ShowCloseButton = message.ShowCloseButton;
                Action = message.Action;
                IsRetryAble = message.RetryAble;
                Code = message.Code;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// This and the next two handlers each copy a single flag from their message to the
        /// matching bound property.
        /// </summary>
        public void Handle(OnShowLoader message)
        {
            try
            {
                ShowLoader = message.ShowLoader;
            }
            catch (Exception ex)
            {
            }
        }
        public void Handle(OnShowSwitchAccountLoader message)
        {
            try
            {
                ShowSwitchAccountLoader = message.ShowSwitchAccountLoader;
            }
            catch (Exception ex)
            {
            }
        }

        public void Handle(OnShowFetchingUserNamesLoader message)
        {
            try
            {
                ShowFetchingUserNamesLoader = message.ShowFetchingUserNamesLoader;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Both SDK flags are stored in Common first. HandleAtomSDKInitialization reads
        /// IsSdkInitializationFailed from there, and OnViewLoaded reads
        /// IsShowInitializingSdkLoader.
        /// </summary>
        public void Handle(OnShowInitializingSdkLoader message)
        {
            try
            {
                Common.IsShowInitializingSdkLoader = message.ShowInitializingSdkLoader;
                Common.IsSdkInitializationFailed = !message.IsSdkInitializationSuccessful;
                // This hides the initializing loader whatever value the message carried in
                // ShowInitializingSdkLoader.
                HandleAtomSDKInitialization();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Option items are searched first. A hit there returns without touching the main index.
        /// A screen matches when it is of the requested type or derives from it, and a negative
        /// index means not found. The match is activated; the settings tab is copied only when the
        /// match is a SettingsViewModel.
        /// </summary>
        public void Handle(NavigateToRequest navigationRequest)
        {
            try
            {

                // A null request or a null type is ignored.
                if (navigationRequest != null && navigationRequest.ViewModelType != null)
                {
                    // IsInstanceOfType also accepts subclasses, so a request for a base type
                    // activates the first screen that derives from it.
                    Func<object, bool> FindItemWithType = (x) => x != null && navigationRequest.ViewModelType.IsInstanceOfType(x);
                    int itemIndex = OptionItems.Index(FindItemWithType);
                    if (itemIndex >= 0)
                    {
                        CustomSelectedOptionsItemIndex = itemIndex;
                        ChangeActiveItem(OptionItems[itemIndex], closePrevious: false);
                        return;
                    }
                    itemIndex = MainItems.Index(FindItemWithType);
                    if (itemIndex >= 0)
                    {
                        CustomSelectedItemIndex = itemIndex;
                        ChangeActiveItem(MainItems[itemIndex], closePrevious: false);
                        var settingsViewModel = MainItems[itemIndex] as SettingsViewModel;
                        if (settingsViewModel != null)
                        {
                            settingsViewModel.SelectedSettingsTab = navigationRequest.SelectedSettingsTab;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Uses AtomModel.Protocols when it is non-empty and otherwise asks the service. Keeps only
        /// "ikev2", "tcp", "udp" and "wireguard" by lower-cased name, then the one whose
        /// lower-cased name equals the argument exactly. So "wireguard" finds a protocol named
        /// "WireGuard" and "WireGuard" does not. A null list or no match gives null.
        /// </summary>
        private async Task<ProtocolModel> GetProtocols(string pureLinksProtocol)
        {
            List<ProtocolModel> response = new List<ProtocolModel>();

            if (AtomModel.Protocols?.Count > 0)
            {
                response = AtomModel.Protocols;
            }
            else
            {
                response = await _atomService.GetProtocols();
            }

            return response
                ?.Where(x => x.Name.ToLower() == "ikev2" || x.Name.ToLower() == "tcp" || x.Name.ToLower() == "udp" || x.Name.ToLower() == "wireguard")
                .Where(x => x.Name.ToLower() == pureLinksProtocol).FirstOrDefault();
        }

        /// <summary>
        /// Acts only on the most recently activated dashboard. A deep link goes through protocol
        /// and country resolution. A plain request starts a quick connect only while disconnected
        /// and is otherwise dropped. Exceptions are swallowed.
        /// </summary>
        public void Handle(ConnectionRequest connectionRequest)
        {
            if (this == _lastDashboardViewModelInstance)
            {
                try
                {
                    if (connectionRequest.IsDeepLinks)
                    {
                        DeepLinksActionFire(connectionRequest);
                    }
                    else
                    {
                        if (AtomModel.IsDisconnected)
                        {
                            QuickConnectViewModel.Connect(false);
                        }
                    }
                }
                catch (Exception exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns what GetProtocols finds for the request's protocol text, or null.
        /// </summary>
        private async Task<ProtocolModel> FindProtocolGivenByUser(ConnectionRequest connectionRequest)
        {
            ProtocolModel protocolModel = await GetProtocols(connectionRequest.Protocol);
            if (protocolModel != null)
            {
                return protocolModel;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// With a protocol, the selected protocol is replaced and popups are suppressed while it
        /// changes. When disconnected, automatic protocol is also turned off and the country
        /// connect starts. When connected, only the protocol setting changes. Without a protocol
        /// the country connect runs whether or not a connection exists.
        /// </summary>
        private void ConnectCountryWithProtocolByDeepLinks(CountryModel _countryProvidedByUser, ProtocolModel _protocolModel = null)
        {
            if (_protocolModel != null)
            {
                _commonProperties.IsHidePopupsForDeepLinkActions = true;
                _settingsViewModel.SelectedProtocol = _protocolModel;
                if (!AtomModel.IsConnected)
                {
                    _settingsViewModel.IsAutomaticProtocol = false;
                    _countriesConnectViewModel.ConnectCountry(_countryProvidedByUser, IsFromAutoConnectOnLaunch: false, ShouldIgnoreQRFilter: false, IsFromDeepLinks: true, IsProtcolChange: true);
                }
                _commonProperties.IsHidePopupsForDeepLinkActions = false;
            }
            else
            {
                _countriesConnectViewModel.ConnectCountry(_countryProvidedByUser, IsFromAutoConnectOnLaunch: false, ShouldIgnoreQRFilter: false, IsFromDeepLinks: true, IsProtcolChange: true);
            }
        }

        /// <summary>
        /// Follows the same rules as the country variant but ends in a quick connect to the
        /// recommended location.
        /// </summary>
        private void ConnectRecommendedCountryByDeepLinks(ProtocolModel _protocolModel = null)
        {
            if (_protocolModel != null)
            {
                _commonProperties.IsHidePopupsForDeepLinkActions = true;
                _settingsViewModel.SelectedProtocol = _protocolModel;
                if (!AtomModel.IsConnected)
                {
                    _settingsViewModel.IsAutomaticProtocol = false;

                    QuickConnectViewModel.Connect(false);
                }
                _commonProperties.IsHidePopupsForDeepLinkActions = false;
            }
            else
            {
                QuickConnectViewModel.Connect(false);
            }
        }

        /// <summary>
        /// A country other than the literal "recommended" is looked up by slug and connected, or
        /// reported as an invalid link if unknown. The comparison is case-sensitive, so
        /// "Recommended" is looked up as a slug. An empty country goes to the recommended connect.
        /// Intrusive links ask before connecting.
        /// </summary>
        private void ConfigureDeepLinks(ConnectionRequest connectionRequest, ProtocolModel _protocolModel = null)
        {
            if (!string.IsNullOrWhiteSpace(connectionRequest.Country) && !"recommended".Equals(connectionRequest.Country))
            {
                CountryModel _countryProvidedByUser = FindCountryGivenByUser(connectionRequest.Country);
                if (_countryProvidedByUser != null)
                {
                    if (connectionRequest.IsIntrusive)
                    {
                        _mixpanelService.SendViewDeepLinkPopup(PureLinksActions.connect.ToString());
                        // Only Yes connects; any other answer leaves the connection as it was,
                        // after the view event has been logged.
                        MessageBoxResult result = Common.PureLinkActionSuccessMessagePopup();
                        if (result == MessageBoxResult.Yes)
                        {
                            ConnectCountryWithProtocolByDeepLinks(_countryProvidedByUser, _protocolModel);
                        }
                    }
                    else
                    {
                        ConnectCountryWithProtocolByDeepLinks(_countryProvidedByUser, _protocolModel);
                    }
                }
                else
                {
                    _mixpanelService.SendViewInvalidDeepLinkPopup(connectionRequest.Url);
                    Common.PureLinkActionFailureMessagePopup();
                }
            }
            else
            {
                if (connectionRequest.IsIntrusive)
                {
                    _mixpanelService.SendViewDeepLinkPopup(PureLinksActions.connect.ToString());
                    MessageBoxResult result = Common.PureLinkActionSuccessMessagePopup();
                    if (result == MessageBoxResult.Yes)
                    {
                        ConnectRecommendedCountryByDeepLinks(_protocolModel);
                    }
                }
                else
                { 
                    ConnectRecommendedCountryByDeepLinks(_protocolModel);
                }
            }
        }


        /// <summary>
        /// async void, so ConnectionRequest handling returns before the protocol lookup finishes.
        /// No protocol or the literal "default" keeps the current protocol. A protocol whose slug
        /// equals the saved one is passed on as null, so nothing switches. A different one is
        /// passed on to replace it. An unknown one shows the invalid-link popup and connects
        /// nothing.
        /// </summary>
        private async void DeepLinksActionFire(ConnectionRequest connectionRequest)
        {

            if (string.IsNullOrWhiteSpace(connectionRequest.Protocol) || connectionRequest.Protocol.Equals("default"))
            {
                ConfigureDeepLinks(connectionRequest);
            }
            else
            {
                ProtocolModel _protocolModel = await FindProtocolGivenByUser(connectionRequest);
                if (_protocolModel != null)
                {
                    if (Common.UserSettings?.SelectedProtocol?.ProtocolSlug == _protocolModel?.ProtocolSlug)
                    {
                        ConfigureDeepLinks(connectionRequest);
                    }
                    else
                    {
                        ConfigureDeepLinks(connectionRequest, _protocolModel);
                    }
                }
                else
                {
                    _mixpanelService.SendViewInvalidDeepLinkPopup(connectionRequest.Url);
                    Common.PureLinkActionFailureMessagePopup();
                }

            }
        }

        /// <summary>
        /// Compares each lower-cased slug with the argument unchanged, so the argument must already
        /// be lower case: "de" finds slug "DE", "DE" does not. Returns null when nothing matches;
        /// AtomModel.Countries must be loaded.
        /// </summary>
        private CountryModel FindCountryGivenByUser(string _country)
        {
            CountryModel _countryProvidedByUser = AtomModel.Countries.Where(x => x.CountrySlug.ToLower() == _country).FirstOrDefault();

            if (_countryProvidedByUser != null)
            {
                return _countryProvidedByUser;
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// In this handler and the delete handler, a failed server call is passed to the error
        /// logger rather than left to escape the async void method.
        /// </summary>
        public async void Handle(NotificationMarkReadRequest request)
        {
            try
            {
                await _dialerToServerService.MarkNotificationAsRead(request.NotificationId);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        public async void Handle(NotificationDeleteRequest request)
        {
            try
            {
                await _dialerToServerService.DeleteNotification(request.NotificationId);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// Every account switch shuts the notifications service down; it starts again only when the
        /// request asks for it.
        /// </summary>
        public void Handle(OnUserSwitchedRequest request)
        {
            NotificationsService?.Deinitialize();
            if (request.IsReinitialize)
            {
                NotificationsService?.Initialize();
            }
        }

        /// <summary>
        /// Called from OnViewLoaded and from the SDK-loader message. On success it fills the tray
        /// menu; on failure it opens the troubleshoot panel in dependencies-missing mode.
        /// </summary>
        public void HandleAtomSDKInitialization()
        {
            ShowInitializingSdkLoader = false;
            if (!Common.IsSdkInitializationFailed)
            {
                // The tray connect entry is added only while disconnected.
                if (AtomModel.IsDisconnected)
                    Common.AddConnectMenuItem(Resources.ContextMenuItemConnect);

                // Recent Connections Items Handler
                if(!Common.RecentEventHandlersAdded)
                {
                    // Reset the eventhandler first to avoid duplicate handler
                    Common.recentEventHandler1 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler1 += OnTrayRecentConnect_Click;

                    Common.recentEventHandler2 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler2 += OnTrayRecentConnect_Click;

                    Common.recentEventHandler3 -= OnTrayRecentConnect_Click;
                    Common.recentEventHandler3 += OnTrayRecentConnect_Click;

                    // The flag lives in Common. Once any instance has attached its handlers, later
                    // calls from every instance skip this block.
                    Common.RecentEventHandlersAdded = true;
                }
                // Common.AddRecentMenuItem runs on every successful call, even when the handlers
                // were attached earlier.
                Common.AddRecentMenuItem(true);
            }
            else
            {
                // IsAtomDependenciesMissing must be set before IsShowUTC. The IsShowUTC setter
                // starts TroubleShoot unless dependencies are missing, so this order opens the
                // panel without a server check.
                IsAtomDependenciesMissing = true;
                IsShowUTC = true;
                // Clearing IsLoading refreshes the title, description and button text. They
                // resolve to the dependencies-missing texts unless another result flag ahead of it
                // is still set.
                IsLoading = false;
                IsShowUtcButtons = false;
                IsShowDependenciesMissingButtons = true;
                TroubleshootTitle = Resources.ApplicationError;
            }
        }
        /// <summary>
        /// Tray recent-location click. Hides the premium view and closes every window except the
        /// first in Application.Current.Windows, going from the end so the remaining indexes stay
        /// valid. Then connects to the recent location whose name equals the menu item's name,
        /// ignoring case. An unknown name connects nothing.
        /// </summary>
        private void OnTrayRecentConnect_Click(object sender, EventArgs e)
            {
            try
            {
                ShowPremiumView = false;
                WindowCollection windows = System.Windows.Application.Current.Windows;
                if (windows != null && windows.Count > 1)
                {
                    for (int i = windows.Count - 1; i > 0; i--)
                    {
                        windows[i].Close();
                    }
                }

                Forms.MenuItem recentSelection = sender as Forms.MenuItem;
                // Takes the first recent location with that name; the sender is expected to be a
                // tray MenuItem.
                LocationModel locationModel = AtomModel.LocationsRecent.Where(x => x.Name.ToLower() == recentSelection.Name.ToLower()).FirstOrDefault(); ;                
                if (locationModel != null)
                {
                    locationModel.FromTrayIcon = true;
                    IoC.Get<CountriesConnectViewModel>().ConnectLocationFromSidePanel(locationModel, ConnectedTo.TrayIcon, false);
                }
            }
            catch (Exception exception)
            {

            }
        }

        #endregion


        #region Update resource files
        /// <summary>
        /// Starts from Common.ProductVersion.
        /// </summary>
        private string _version = Common.ProductVersion;
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        /// <summary>
        /// Returns to the home screen and marks option item 0; the previous screen is deactivated,
        /// not closed.
        /// </summary>
        public void Home()
        {
            CustomSelectedItemIndex = 0;
            CustomSelectedOptionsItemIndex = 0;
            ChangeActiveItem(MainItems[0], closePrevious: false);
        }

        #endregion

        #region UTC Properties
        /// <summary>
        /// Besides itself, it raises notifications for IsShowSolution and the three derived texts.
        /// The result flags raise only their own names, so TroubleShoot sets IsLoading after a flag
        /// to refresh the panel.
        /// </summary>
        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => IsShowSolution);
                NotifyOfPropertyChange(() => UtcTitle);
                NotifyOfPropertyChange(() => UtcDesc);
                NotifyOfPropertyChange(() => PrimaryCtaText);
            }
        }

        /// <summary>
        /// Always false.
        /// </summary>
        public bool IsShowSolution
        {
            get { return false; }
        }

        /// <summary>
        /// Setting true starts TroubleShoot unless IsAtomDependenciesMissing is set; setting false
        /// only hides the panel.
        /// </summary>
        private bool isShowUTC;
        public bool IsShowUTC
        {
            get { return isShowUTC; }
            set
            {
                isShowUTC = value;
                NotifyOfPropertyChange(() => IsShowUTC);
                if (isShowUTC && !IsAtomDependenciesMissing)
                {
                    TroubleShoot();
                }
            }
        }


        private bool _IsShowSupport;
        public bool IsShowSupport
        {
            get { return _IsShowSupport; }
            set
            {
                _IsShowSupport = value;
                NotifyOfPropertyChange(() => IsShowSupport);
            }
        }

        private bool _IsInvalidCreds;
        public bool IsInvalidCreds
        {
            get { return _IsInvalidCreds; }
            set
            {
                _IsInvalidCreds = value;
                NotifyOfPropertyChange(() => IsInvalidCreds);
            }
        }
        private bool _IsAtomDependenciesMissing;
        public bool IsAtomDependenciesMissing
        {
            get { return _IsAtomDependenciesMissing; }
            set
            {
                _IsAtomDependenciesMissing = value;
                NotifyOfPropertyChange(() => IsAtomDependenciesMissing);
            }
        }
        private bool _IsExpired;
        public bool IsExpired
        {
            get { return _IsExpired; }
            set
            {
                _IsExpired = value;
                NotifyOfPropertyChange(() => IsExpired);
            }
        }

        private bool _IsDisabled;
        public bool IsDisabled
        {
            get { return _IsDisabled; }
            set
            {
                _IsDisabled = value;
                NotifyOfPropertyChange(() => IsDisabled);
            }
        }
        /// <summary>
        /// Not set in this class; PrimaryCTA treats it like IsDisabled.
        /// </summary>
        private bool _IsInactive;
        public bool IsInactive
        {
            get { return _IsInactive; }
            set
            {
                _IsInactive = value;
                NotifyOfPropertyChange(() => IsInactive);
            }
        }

        private bool _IsTryLocation;
        public bool IsTryLocation
        {
            get { return _IsTryLocation; }
            set
            {
                _IsTryLocation = value;
                NotifyOfPropertyChange(() => IsTryLocation);
            }
        }
        private bool _IsTryProtocol;
        public bool IsTryProtocol
        {
            get { return _IsTryProtocol; }
            set
            {
                _IsTryProtocol = value;
                NotifyOfPropertyChange(() => IsTryProtocol);
            }
        }
        /// <summary>
        /// Copied from the banner message's RetryAble; for dedicated connections it decides between
        /// retry and contact support.
        /// </summary>
        private bool _IsRetryAble;
        public bool IsRetryAble
        {
            get { return _IsRetryAble; }
            set
            {
                _IsRetryAble = value;
                NotifyOfPropertyChange(() => IsRetryAble);
            }
        }

        private bool _IsTryAgain;
        public bool IsTryAgain
        {
            get { return _IsTryAgain; }
            set
            {
                _IsTryAgain = value;
                NotifyOfPropertyChange(() => IsTryAgain);
            }
        }

        private bool _IsContactSupport;
        public bool IsContactSupport
        {
            get { return _IsContactSupport; }
            set
            {
                _IsContactSupport = value;
                NotifyOfPropertyChange(() => IsContactSupport);
            }
        }

        /// <summary>
        /// Kept apart from IsContactSupport so it gets its own description and a primary action
        /// that routes to chat and leaves the panel open.
        /// </summary>
        private bool _IsContactSupportFor5059;
        public bool IsContactSupport5059
        {
            get { return _IsContactSupportFor5059; }
            set
            {
                _IsContactSupportFor5059 = value;
                NotifyOfPropertyChange(() => IsContactSupport5059);
            }
        }

        /// <summary>
        /// Default panel title; a failed SDK initialization replaces it with the application-error
        /// text.
        /// </summary>
        private string _TroubleshootTitle = Resources.UnabletoConnectHeading;
        public string TroubleshootTitle
        {
            get { return _TroubleshootTitle; }
            set
            {
                _TroubleshootTitle = value;
                NotifyOfPropertyChange(() => TroubleshootTitle);
            }
        }

        /// <summary>
        /// Takes the first set flag in this priority order: invalid credentials, expired, disabled,
        /// try location, try protocol, try again, either contact-support flag, missing
        /// dependencies. With none set it is empty. With IsExpired and IsTryLocation both true, the
        /// expired title wins.
        /// </summary>
        public string UtcTitle
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Properties.Resources.InvalidCredentials;
                }
                if (IsExpired)
                {
                    return Properties.Resources.AccountIsExpired;
                }
                if (IsDisabled)
                {
                    return Properties.Resources.AccountIsDisabled;
                }
                if (IsTryLocation)
                {
                    return Properties.Resources.TryAnotherLocation;
                }
                if (IsTryProtocol)
                {
                    return Properties.Resources.EnableAutomaticProtocol;
                }
                if (IsTryAgain)
                {
                    return Properties.Resources.UtcDedicatedTryAgainTitle;
                }
                if (IsContactSupport || IsContactSupport5059)
                {
                    return Properties.Resources.UtcDedicatedContactTitle;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Properties.Resources.AtomDependenciesMissingTitle;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the UtcTitle order, except that the two contact-support flags get separate
        /// descriptions.
        /// </summary>
        public string UtcDesc
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Properties.Resources.InvalidCredentialsDesc;
                }
                if (IsExpired)
                {
                    return Properties.Resources.AccountIsExpiredDesc;
                }
                if (IsDisabled)
                {
                    return Properties.Resources.AccountIsDisabledDesc;
                }
                if (IsTryLocation)
                {
                    return Properties.Resources.TryAnotherLocationDesc;
                }
                if (IsTryProtocol)
                {
                    return Properties.Resources.EnableAutomaticProtocolDesc;
                }
                if (IsTryAgain)
                {
                    return Properties.Resources.UtcDedicatedTryAgainDesc;
                }
                if (IsContactSupport)
                {
                    return Properties.Resources.UtcDedicatedContactDesc;
                }
                if (IsContactSupport5059)
                {
                    return Properties.Resources.UtcDedicatedContactDesc5059;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Properties.Resources.AtomDependenciesMissingDesc;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the UtcTitle order; it labels the button that PrimaryCTA handles.
        /// </summary>
        public string PrimaryCtaText
        {
            get
            {
                if (IsInvalidCreds)
                {
                    return Properties.Resources.Logout;
                }
                if (IsExpired)
                {
                    return Properties.Resources.ExpireStickBannerButtonText;
                }
                if (IsDisabled)
                {
                    return Properties.Resources.ConnectSupportAgent;
                }
                if (IsTryLocation)
                {
                    return Properties.Resources.ChangeLocation;
                }
                if (IsTryProtocol)
                {
                    return Properties.Resources.ChangeVPNProtocol;
                }
                if (IsTryAgain)
                {
                    return Properties.Resources.TryAgain;
                }
                if (IsContactSupport || IsContactSupport5059)
                {
                    return Properties.Resources.ContactSupport;
                }
                if (IsAtomDependenciesMissing)
                {
                    return Properties.Resources.Restart;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// LoginMethod is written through it, and on logout without RememberMe so are the stored
        /// username and password.
        /// </summary>
        public ISettingsProvider Settings { get; }
        public INotificationsService NotificationsService { get; }
        public NotificationsViewModel NotificationsViewModel { get; }
        public FlyoutConnectionDetailsViewModel FlyoutConnectionDetails { get; }
        #endregion

        /// <summary>
        /// Runs when the troubleshoot panel opens. It clears earlier results, reloads the profile
        /// from the server and sets a result flag, which the derived texts then show. Unusable
        /// profiles end in a message box that closes the panel. Paths that do not return early end
        /// with an app_complete_troubleshoot event carrying a short label of the result.
        /// </summary>
        public async void TroubleShoot()
        {
            // The run starts in the loading state with these flags cleared; IsContactSupport,
            // IsContactSupport5059 and IsInactive are not in this list.
            IsLoading = true;
            IsShowSupport = false;
            IsInvalidCreds = false;
            IsExpired = false;
            IsDisabled = false;
            IsTryLocation = false;
            IsTryProtocol = false;
            IsTryAgain = false;
            string SuggestedSolution = string.Empty;
            try
            {
                // Code 5059 skips every server call and goes straight to the chat-support result.
                if (Code != 5059)
                {
                    // The auth token is refreshed before the profile is requested.
                    await AuthTokenHelper.GetAuthToken();

                    Common.loginReply = await _dialerToServerService.GetUserProfile();

                    // A null reply keeps the previous profile in AtomModel.
                    AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;

                    // Only a reply with response code 200 is examined further. Any other code, or
                    // no reply, gives the invalid-credentials result.
                    if (Common.loginReply != null && Common.loginReply.header.response_code == 200)
                    {
                        Settings.LoginMethod = Common.loginReply.body.Method;
                        if (Common.loginReply.body != null)
                        {
                            // With no VPN users, or an unmigrated account below, a message box is
                            // shown and the panel closed. The isShowUTC field is written directly,
                            // which skips the setter's TroubleShoot call and change notification.
                            if (Common.loginReply.body.VPNUsers == null || Common.loginReply.body.VPNUsers?.Count <= 0)
                            {
                                ShowMessageBox(MessageBoxFor.NoServiceFound);
                                isShowUTC = false;
                                IsError = false;
                                return;
                            }

                            if (!Common.loginReply.body.IsMigrated)
                            {
                                ShowMessageBox(MessageBoxFor.NotMigrated);
                                isShowUTC = false;
                                IsError = false;
                                return;
                            }

                            Common.VpnUsernames = Common.loginReply.body.VPNUsers;
                            // The selected username is found again by name in the fresh list. If
                            // it is gone the selection becomes null and neither status check below
                            // matches.
                            Common.SelectedVpnUsername = Common.VpnUsernames?.Where(x => x.username == Common.SelectedVpnUsername.username).FirstOrDefault();
                            if (Common.SelectedVpnUsername?.status == UserStatusCode.EXPIRED.ToString())
                            {
                                IsExpired = true;
                                SuggestedSolution = "expired";
                                IsLoading = false;
                                return;
                            }
                            if (Common.SelectedVpnUsername?.status == UserStatusCode.DISABLED.ToString())
                            {
                                IsDisabled = true;
                                SuggestedSolution = "disabled";
                                IsLoading = false;
                                return;
                            }
                            // For methods other than LoginMethod.Fusion, the stored password is
                            // compared with the server's password for the selected username after
                            // Descifrar.Manager.Decrypt; a mismatch gives invalid credentials.
                            if (Common.loginReply.body.Method != LoginMethod.Fusion.ToString())
                            {
                                LoginReply authenticationKeyByUserNameReply = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username.ToLower(), AtomModel.UUID);
                                if (authenticationKeyByUserNameReply.body != null && !string.IsNullOrEmpty(authenticationKeyByUserNameReply.body.password))
                                {
                                    if (AtomModel.Password != Descifrar.Manager.Decrypt(authenticationKeyByUserNameReply.body.password, true))
                                    {
                                        IsInvalidCreds = true;
                                        SuggestedSolution = "invalid";
                                        IsLoading = false;
                                        return;
                                    }
                                }
                                else
                                {
                                    // When the reply carries no password, an unmigrated account
                                    // gets a message with the response code and anything else the
                                    // generic message. Both end the run without a result flag or
                                    // event.
                                    if (authenticationKeyByUserNameReply.body != null && !authenticationKeyByUserNameReply.body.is_migrated)
                                    {
                                        ShowMessageBox(MessageBoxFor.SomeThingWentWrongNotMigrated, authenticationKeyByUserNameReply.header.response_code);
                                        return;
                                    }
                                    ShowMessageBox(MessageBoxFor.Unknown);
                                    return;
                                }
                            }

                            // Dedicated connections split on whether the banner marked the failure
                            // retryable. Other locations suggest a protocol change when automatic
                            // protocol is off and a location change when it is on.
                            if (AtomModel.connectingFrom == ConnectingFrom.Dedicated)
                            {
                                if (IsRetryAble)
                                {
                                    IsTryAgain = true;
                                    SuggestedSolution = "retry";
                                    IsShowSupport = true;
                                }
                                else
                                {
                                    IsContactSupport = true;
                                    SuggestedSolution = "support";
                                }
                                IsLoading = false;
                            }
                            else
                            {
                                if (!Common.UserSettings.IsAutomaticProtocol)
                                {
                                    IsTryProtocol = true;
                                    SuggestedSolution = "switch";
                                    IsLoading = false;
                                }
                                else
                                {
                                    IsTryLocation = true;
                                    SuggestedSolution = "switch";
                                    IsLoading = false;
                                    IsShowSupport = true;
                                }
                            }
                        }
                        else
                        {
                            ShowMessageBox(MessageBoxFor.Unknown);
                            isShowUTC = false;
                            IsError = false;
                        }
                    }
                    else
                    {
                        IsInvalidCreds = true;
                        SuggestedSolution = "invalid";
                        IsLoading = false;
                    }
                }
                else
                {
                    IsContactSupport5059 = true;
                    SuggestedSolution = "support";
                    IsLoading = false;
                }

                var props = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
                props.Add("result", SuggestedSolution);
                _mixpanelService.FireEvent(Service.MixpanelEvents.app_complete_troubleshoot, AtomModel.HostingID, props);
            }
            catch (Exception ex)
            {
                // Any exception shows the generic message, which also closes the panel.
                ShowMessageBox(MessageBoxFor.Unknown);
            }
        }

        /// <summary>
        /// Shows the dialog for Type. Every case except MultipleUsernamesFound closes the
        /// troubleshoot panel, and NoServiceFound closes it without a dialog. code is appended to
        /// the not-available text, so with the default the message ends in "-1".
        /// </summary>
        private void ShowMessageBox(MessageBoxFor Type, int code = -1)
        {
            Dictionary<string, object> mixpanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            switch (Type)
            {
                case MessageBoxFor.NotMigrated:
                    if (MessageBoxExtended.Show(Properties.Resources.MigrationContent, Properties.Resources.MessageBoxAccountSecurityCaption, MessageBoxButton.OK, Properties.Resources.PelvaTecAlert, buttonOkayText: Properties.Resources.Migrate) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnplatform.example/applinks/migrate?_username__uuid__token_"));
                    }
                    ClearUTC();
                    break;
                case MessageBoxFor.NoServiceFound:
                    ClearUTC();
                    break;
                case MessageBoxFor.SomeThingWentWrongNotMigrated:
                    if (MessageBoxExtended.Show(Properties.Resources.AccountNotAvailableMessage + code.ToString(), Properties.Resources.MessageBoxSorryCaption, MessageBoxButton.OKCancel, Properties.Resources.PelvaTecAlert, buttonOkayText: Properties.Resources.ContactSupport, buttonCancelText: Properties.Resources.Cancel) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
                    }
                    ClearUTC();
                    break;
                case MessageBoxFor.Unknown:
                    {
                        MessageBoxExtended.Show(Properties.Resources.SomethingwentwrongUtc, Properties.Resources.MessageBoxSorryCaption, MessageBoxButton.OK, Properties.Resources.PelvaTecAlert, buttonOkayText: Properties.Resources.OK, buttonCancelText: string.Empty);
                        ClearUTC();
                    }
                    break;
                case MessageBoxFor.MultipleUsernamesFound:
                    break;
            }

        }

        /// <summary>
        /// Dispatches the primary button in the same flag order as PrimaryCtaText, with IsInactive
        /// handled alongside IsDisabled; with no flag set nothing happens.
        /// </summary>
        public void PrimaryCTA()
        {
            if (IsInvalidCreds)
            {
                LogoutUtc();
            }
            else if (IsExpired)
            {
                RenewNow();
            }
            else if (IsDisabled || IsInactive)
            {
                ContactSupport();
            }
            else if (IsTryLocation)
            {
                TryLocation();
            }
            else if (IsTryProtocol)
            {
                TryProtocol();
            }
            else if (IsTryAgain)
            {
                TryAgainDedicatedIp();
            }
            else if (IsContactSupport)
            {
                ContactSupport();
            }
            else if (IsContactSupport5059)
            {
                RouteToChat();
            }
        }

        /// <summary>
        /// Logs a cancel event with source "troubleshoot" and closes the panel.
        /// </summary>
        public void Cancel()
        {
            Dictionary<string, object> props = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
            props.Add("source", "troubleshoot");
            _mixpanelService.FireEvent(Service.MixpanelEvents.app_cancel_troubleshoot, AtomModel.HostingID, props);
            ClearUTC();
        }

        /// <summary>
        /// Logs out from the troubleshoot panel. It closes the panel, resets session flags and the
        /// profile, and disconnects if connected. It keeps stored credentials only when RememberMe
        /// is set, clears the tray entries, saves settings and requests the login screen. The
        /// logout event is sent after that request has been awaited.
        /// </summary>
        public async void LogoutUtc()
        {
            ClearUTC();
            Common.IsFromLogout = true;
            Common.UserPressedLogout = true;
            AtomModel.IsLoggedIn = false;
            Common.IsExpiredUser = false;
            Common.IsElteNia = false;
            Common.IsDisabledUser = false;
            Common.IsInActiveUser = false;
            Common.KillMessageBoxIsBusy = false;
            AtomModel.Profile = new ProfileReply();
            AtomModel.BeforeConnectionLocation = string.Empty;
            AtomModel.AfterConnectionLocation = string.Empty;

            Common.LoadFastestServer = true;

            if (AtomModel.IsConnected)
            {
                _atomService.Disconnect(true);
            }
            if (!Properties.Settings.Default.RememberMe)
            {
                Settings.Username = string.Empty;
                Settings.Password = string.Empty;
            }
            AtomModel.IsBannerManuallyClosed = false;
            PelvaTec.App.Properties.Settings.Default.IsLoggedInWithFusionAuth = false;
            PelvaTec.App.Properties.Settings.Default.Save();

            //Remove Context Menu Instances
            Common.RemoveMenuItem(Resources.ContextMenuItemConnect);
            Common.RemoveRecentsFromTrayOnLogout();
            await Common.SaveSettings(changed: true);
            await _eventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowLogin = true });
            PostAppClickCtaTroubleshoot("logout");
        }

        /// <summary>
        /// Logs the troubleshoot solution the user picked, on a copy of the common properties.
        /// </summary>
        public void PostAppClickCtaTroubleshoot(string solution)
        {
            Dictionary<string, object> props = new Dictionary<string, object>(Common.MixPanelPropertiesDictionary);
            props.Add("solution", solution);
            _mixpanelService.FireEvent(Service.MixpanelEvents.app_click_cta_troubleshoot, AtomModel.HostingID, props);
        }

        /// <summary>
        /// Common.IsElteNia selects the renewal page; the panel closes after the event.
        /// </summary>
        public void RenewNow()
        {
            if (Common.IsElteNia)
            {
                BrowserHelper.OpenBrowser(string.Empty, "https://www.newsservice.example/");
            }
            else
            {
                BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnplatform.example/applinks/home?_username__uuid__token_"));
            }
            PostAppClickCtaTroubleshoot("renew");
            ClearUTC();
        }

        /// <summary>
        /// Non-dedicated connections prefer the banner's ActionButtonUrl and fall back to the
        /// support page when it is empty. Dedicated connections go straight to the support page.
        /// </summary>
        public void ContactSupport()
        {
            if (AtomModel.connectingFrom != ConnectingFrom.Dedicated)//Other Locations
            {
                if (!string.IsNullOrEmpty(ActionButtonUrl))
                {
                    BrowserHelper.OpenBrowser(string.Empty, ActionButtonUrl);
                }
                else
                {
                    BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
                }
            }
            else //Dedicated Location
            {
                BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
            }
            PostAppClickCtaTroubleshoot("contact support");
            ClearUTC();
        }

        /// <summary>
        /// Unlike ContactSupport, it leaves the troubleshoot panel open.
        /// </summary>
        public void RouteToChat()
        {
            BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/support/");
            PostAppClickCtaTroubleshoot("contact support");
        }

        /// <summary>
        /// Switches to the location list at MainItems index 1.
        /// </summary>
        public void TryLocation()
        {
            CustomSelectedItemIndex = 1;
            ChangeActiveItem(MainItems[1], closePrevious: false);
            PostAppClickCtaTroubleshoot("switch location");
            ClearUTC();
        }

        public void TryProtocol()
        {
            RedirectToProtocol();
            PostAppClickCtaTroubleshoot("switch protocol");
            ClearUTC();
        }

        /// <summary>
        /// The panel is closed before the dedicated IP connect starts.
        /// </summary>
        public void TryAgainDedicatedIp()
        {
            PostAppClickCtaTroubleshoot("try again");
            ClearUTC();
            IoC.Get<CountriesConnectViewModel>().ConnectFromDedicatedIP();
        }

        /// <summary>
        /// The three settings redirects differ only in Common.SettingsTabIndex: 0 here, 1 for
        /// protocol and 2 for split tunnelling. Each clears the options selection and activates the
        /// screen at the index GetSettingsScreenIndex returns.
        /// </summary>
        public void RedirectToSettings()
        {
            Common.SettingsTabIndex = 0;
            CustomSelectedOptionsItemIndex = -1;
            int settingsScreenIndex = GetSettingsScreenIndex();
            CustomSelectedItemIndex = settingsScreenIndex;
            ChangeActiveItem(MainItems[settingsScreenIndex], closePrevious: false);
        }

        /// <summary>
        /// Sets CustomSelectedOptionsItemIndex to 0, where the settings redirects use -1, and
        /// activates MainItems[1].
        /// </summary>
        public void RedirectToLocation()
        {
            Common.SettingsTabIndex = 0;
            CustomSelectedOptionsItemIndex = 0;
            CustomSelectedItemIndex = 1;
            ChangeActiveItem(MainItems[1], closePrevious: false);
        }

        public void RedirectToProtocol()
        {
            Common.SettingsTabIndex = 1;
            CustomSelectedOptionsItemIndex = -1;
            int settingsScreenIndex = GetSettingsScreenIndex();
            CustomSelectedItemIndex = settingsScreenIndex;
            ChangeActiveItem(MainItems[settingsScreenIndex], closePrevious: false);
        }

        public void RedirectToSplit()
        {
            Common.SettingsTabIndex = 2;
            CustomSelectedOptionsItemIndex = -1;
            int settingsScreenIndex = GetSettingsScreenIndex();
            CustomSelectedItemIndex = settingsScreenIndex;
            ChangeActiveItem(MainItems[settingsScreenIndex], closePrevious: false);
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass does not match. When nothing matches,
        /// FirstOrDefault gives null and IndexOf returns -1.
        /// </summary>
        private int GetSettingsScreenIndex()
        {
            object settingsViewModel = MainItems.FirstOrDefault(x => x?.GetType() == typeof(FenlatecSettingsViewModel));
            return MainItems.IndexOf(settingsViewModel);
        }

        /// <summary>
        /// Sets IsShowUTC to false, which hides the panel without starting TroubleShoot. It also
        /// clears the banner and enables the tray items that were disabled when the panel opened.
        /// </summary>
        public void ClearUTC()
        {
            IsShowUTC = false;
            IsError = false;
            Common.UtcError = null;
            Common.EnableTrayItems();
            IsShowSupport = false;
        }

        /// <summary>
        /// Starts a new process from the application assembly's path, then shuts the current
        /// application down.
        /// </summary>
        public void Restart()
        {
            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Opens the error-support page and then ends the process at once through Exit.
        /// </summary>
        public void MoreDetails()
        {
            BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnplatform.example/applinks/error-support?source=atom&error_code=n111");
            Exit();
        }

        /// <summary>
        /// Environment.Exit ends the process with code 0 without going through
        /// Application.Shutdown.
        /// </summary>
        public void Exit()
        {
            Environment.Exit(0);
        }
        /// <summary>
        /// Runs on a pool thread. The dislike-reasons subscription has its own catch, so its
        /// failure does not stop notifications from starting. A failure of the troubleshoot-error
        /// subscription skips both and is logged.
        /// </summary>
        private void SetupRealtimeData()
        {
            if (!Common.HasSubscription)
                return;

            Task.Run(() =>
            {
                try
                {
                    var service = IoC.Get<ITroubleshootErrorService>();
                    service.GetRealtimeChanges();
                    try
                    {
                        var dislikeService = IoC.Get<IDislikeReasonsService>();
                        dislikeService.GetRealtimeChanges();
                    }
                    catch { }

                    // Notifications
                    NotificationsService?.Initialize();
                }
                catch (Exception ex)
                {
                    _sentryService.LoggingException(ex);
                }
                catch
                {

                }
            });
        }
        #region Grace Period

        /// <summary>
        /// The payment gateway name is null when the profile, its body or the gateway is missing;
        /// "via" is always "Login".
        /// </summary>
        private Dictionary<string, object> GetPaymentGatewayMixpanelProperties(ProfileReply profile)
        {
            return new Dictionary<string, object>() {
                { "payment_gateway", profile?.body?.PaymentGateway?.Name },
                { "via", "Login" }
            };
        }

        /// <summary>
        /// Merges the given properties into a fresh common set. Dictionary.Add throws if a key
        /// already exists there.
        /// </summary>
        private void SendMixpanelEvent(string eventName, Dictionary<string, object> mixpanelProperties = null)
        {
            var props = new MixpanelProperties().MixPanelPropertiesDictionary;
            if (mixpanelProperties != null)
            {
                foreach (var item in mixpanelProperties)
                {
                    props.Add(item.Key, item.Value);
                }
            }

            _mixpanelService.FireEvent(eventName, AtomModel.HostingID, props);
        }

        #endregion

        #region Addon Purchase

        /// <summary>
        /// Only the most recently activated dashboard starts the purchase, so each message leads to
        /// a single purchase call.
        /// </summary>
        public void Handle(OnPurchaseAddon message)
        {
            if (this == _lastDashboardViewModelInstance)
            {
                _addonPurchaseEngine.Purchase(message.AddonType);
            }
        }

        #endregion

        #region Install Missing Dependenies

        /// <summary>
        /// True only when the installer's result equals DependenciesInstaller.Success.
        /// </summary>
        private async Task<bool> InstallThirdPartyDependenies()
        {
            DependenciesInstaller dependenciesInstaller = new DependenciesInstaller();
            int thirdPartyDependenciesResult = await dependenciesInstaller.InstallDependencies();
            if (thirdPartyDependenciesResult == DependenciesInstaller.Success)
            {
                return true;
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// After confirmation, the installation loader stays up while dependencies install, and a
        /// failure offers the support page. An exception skips lowering the loader here; the catch
        /// in actioncta does it instead.
        /// </summary>
        private async Task InstallPureApp()
        {
            if (MessageBoxExtended.Show(Resources.ReInstallFenlatecVPNAppMessage, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo, Resources.PelvaTecAlert, buttonOkayText: Resources.Proceed, buttonCancelText: Resources.Cancel) == MessageBoxResult.OK)
            {
                ShowLoaderForAtomInstallation = true;
                bool thirdPartyInstallationStatus = await InstallThirdPartyDependenies();
                if (!thirdPartyInstallationStatus)
                {
                    if (MessageBoxExtended.Show(Resources.IssueFacedDuringReInstallationProcessMessage, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo, Resources.PelvaTecAlert, buttonOkayText: Resources.TalkToSupport, buttonCancelText: Resources.Cancel) == MessageBoxResult.OK)
                        BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://www.vpnapp.example/support/"));
                }
                ShowLoaderForAtomInstallation = false;
            }
        }

        #endregion

        #region Auto Connect after Launch Logic

        /// <summary>
        /// Loads protocols, countries and cities on a pool thread and caches the countries in user
        /// settings as JSON. It connects only when auto-connect is on and the user has not logged
        /// out, or a deep link is queued. The app must be disconnected and not connecting, and a
        /// named auto-connect option must exist, even for deep links.
        /// </summary>
        private async Task AutoConnectAfterLaunch()
        {
            _hasAutoConnected = true;
            await Task.Run(async () =>
            {
                AtomModel.Protocols = await _atomService.GetProtocols();

                // An empty protocol string is passed; the awaited continuation stores the
                // countries before the cities are requested.
                await _atomService.GetCountriesWithPingByProtocol("").ContinueWith(result =>
                {
                    AtomModel.Countries = result.Result;
                });

                AtomModel.Cities = await _atomService.GetCities();
                Properties.Settings.Default.AllCountries = Newtonsoft.Json.JsonConvert.SerializeObject(AtomModel.Countries);
                Properties.Settings.Default.Save();

                if ((Common.UserSettings.AutoConnect && !Common.UserPressedLogout) || Common.DeepLinksQueue.Count > 0)
                {
                    if (AtomModel.IsDisconnected && !AtomModel.IsConnecting)
                    {
                        AtomModel.BeforeConnectionLocation = string.Empty;
                        if (Common.UserSettings.SelectedAutoConnectOption?.Name != null && !string.IsNullOrEmpty(Common.UserSettings.SelectedAutoConnectOption.Name))
                        {
                            AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.SettingsPopup;
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.Vpn;
                            AtomModel.ConnectedTo = ConnectedTo.AutomaticLaunch;
                            // A queued deep link takes over: it is handed on as
                            // DeepLinksOnAutoLaunch and the configured option is ignored.
                            if (Common.DeepLinksQueue?.Count > 0)
                            {
                                _eventAggregator.PublishOnUIThread(new DeepLinksOnAutoLaunch());
                            }
                            else
                            {
                                // The option is matched by its display name; a name without a case
                                // connects nothing.
                                switch (Common.UserSettings.SelectedAutoConnectOption.Name)
                                {
                                    case "Recently Connected Location":
                                        {
                                            if (AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0)
                                            {
                                                // Uses the first recent location whose protocol is
                                                // supported: a city sets OtherLocation and a country
                                                // Whitelist. With no supported or no recent
                                                // location, the recommended quick connect runs.
                                                if (AtomModel.LocationsRecent.Any(x => x.ProtocolSupported))
                                                {
                                                    if (AtomModel.LocationsRecent.Where(x => x.ProtocolSupported).FirstOrDefault().IsCity)
                                                    {
                                                        AtomModel.connectingFrom = ConnectingFrom.OtherLocation;
                                                    }
                                                    else
                                                    {
                                                        AtomModel.connectingFrom = ConnectingFrom.Whitelist;
                                                    }
                                                    _countriesConnectViewModel.ConnectLocationFromSidePanel(AtomModel.LocationsRecent.Where(x => x.ProtocolSupported).FirstOrDefault(), ConnectedTo.AutomaticLaunch, true);
                                                }
                                                else
                                                {
                                                    QuickConnectViewModel.Connect(true);
                                                }
                                            }
                                            else
                                            {
                                                QuickConnectViewModel.Connect(true);
                                            }
                                        }
                                        break;
                                    case "Recommended Location":
                                        {
                                            QuickConnectViewModel.Connect(true);
                                        }
                                        break;
                                    case "Specific Location":
                                        {
                                            // Connects to the location saved in the user settings.
                                            _countriesConnectViewModel.ConnectLocationFromSidePanel(Common.UserSettings.AutoConnectSelectedLocation, ConnectedTo.AutomaticLaunch, true);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs the whole sequence for each such message and sets _hasAutoConnected.
        /// </summary>
        public async void Handle(OnAutoConnecAfterAppLaunch message)
        {
            await AutoConnectAfterLaunch();
        }

        #endregion

        #region Premium And Free Screen

        #region Methods

        /// <summary>
        /// Warns about the payment redirect, then opens the purchase page with the e-mail
        /// placeholder replaced by Common.UserEmail.
        /// </summary>
        public void Upgrade()
        {
            MessageBoxExtended.Show($"You will now be redirected to the payment website. Please login again after completing the payment process.", "Attention");
            BrowserHelper.OpenBrowser(string.Empty, "https://www.vpnapp.example/buyvpn/?useremail=_user_email_".Replace("_user_email_", Common.UserEmail));
        }
        /// <summary>
        /// Hides the premium screen; the setter also refreshes the button caption.
        /// </summary>
        public void ContinueFree()
        {
            ShowPremiumView = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Caption set by the ShowPremiumView setter.
        /// </summary>
        private string _actionButtonPremiumView;
        public string ActionButtonPremiumView
        {
            get { return _actionButtonPremiumView; }
            set
            {
                _actionButtonPremiumView = value;
                NotifyOfPropertyChange("ActionButtonPremiumView");
            }
        }

        private bool _showPremiumView;
        /// <summary>
        /// Without Common.loginReply or its body the button offers the upgrade. The button text is
        /// recomputed on every assignment, including when the view is hidden.
        /// </summary>
        public bool ShowPremiumView
        {
            get { return _showPremiumView; }
            set
            {
                _showPremiumView = value;
                if (Common.loginReply?.body?.IsExpired == true)
                    ActionButtonPremiumView = "RENEW SUBSCRIPTION";
                else
                    ActionButtonPremiumView = "UPGRADE TO PREMIUM";
                NotifyOfPropertyChange("ShowPremiumView");
            }

        }

        #endregion

        #endregion

        /// <summary>
        /// Mirrors the message's flag; each assignment also recomputes the button caption.
        /// </summary>
        public async void Handle(OnShowSubscribePremium message)
        {
            if (message.ShowSubscribePremiumScreen)
                ShowPremiumView = true;
            else
                ShowPremiumView = false;
        }
        /// <summary>
        /// The back message returns to the home screen through Home.
        /// </summary>
        public async void Handle(OnBack message)
        {
            this.Home();
        }
    }
}
