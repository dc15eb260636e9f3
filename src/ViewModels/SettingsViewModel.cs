/*
 * Backs the settings screen. On activation it reads the registry Run key and the stored user
 * settings into bindable properties, and builds the protocol list and the auto-connect choices.
 * Each property setter writes its value back to Common.UserSettings or the application settings,
 * saves, and mirrors the value into the shared static AtomModel state. Most setters first apply a
 * premium check and a "disconnect first" dialog, and all of these are skipped while the
 * IsLoadingSettings and SettingViewLoad flags are raised during loading. A protocol change reloads
 * the country, city and channel lists through IAtomService. Messages arrive through the event
 * aggregator to update the location, the split-tunnel app list and the tray-notification toggle,
 * and the class publishes overlay, error, clear-preference and exit requests.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using PelvaTec.App.Helper;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.UserControls;
using PelvaTec.App.Views;
using PelvaTec.Contracts.Entities;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IWindowManager = Caliburn.Micro.IWindowManager;
using WindowManager = Caliburn.Micro.WindowManager;
using PelvaTec.App.Extension;

namespace PelvaTec.App.ViewModels
{
    using App = global::PelvaTec.App;
    /// <summary>
    /// Receives three message types through the Handle methods at the end of the class; these only
    /// arrive after the constructor subscribes this instance to the event aggregator.
    /// </summary>
    public class SettingsViewModel : ConnectionStatus, IHandle<OnSelectSpecificLocation>, IHandle<OnSelectSpecificApplication>, IHandle<OnChangeShowMinimizeToTrayNotificationSetting>
    {
        /// <summary>
        /// Used both to receive the subscribed messages and to publish overlay, error,
        /// clear-preference and exit requests on the UI thread.
        /// </summary>
        private IEventAggregator _events;
        /// <summary>
        /// Supplies the protocol list when AtomModel has none cached, plus per-protocol country,
        /// city and channel lists.
        /// </summary>
        private IAtomService _atomService;
        /// <summary>
        /// Runs the update check for CheckForUpdates and sets AtomModel.UpdateType, which is read
        /// afterwards.
        /// </summary>
        private UpdateViewModel _updateViewModel;
        private IMixpanelService _mixpanelService;
        /// <summary>
        /// Its IsHidePopupsForDeepLinkActions flag suppresses the confirmation dialogs in the
        /// protocol setters.
        /// </summary>
        private readonly ICommonProperties _commonProperties;
        /// <summary>
        /// Used by the protocol setters to reconnect to the last connected city or country.
        /// </summary>
        private CountriesConnectViewModel _countriesConnectViewModel;



        #region Binding Fields

        private bool _isLoading = false;
        /// <summary>
        /// Raised only around the IsSplitEnable = false call inside SelectedProtocol, so that
        /// IsSplitEnable skips its connected-state refusal during the WireGuard switch.
        /// </summary>
        private bool _isFromWireGuard = false;

        private BindableCollection<ApplicationListModel> _applications = new BindableCollection<ApplicationListModel>();

        private bool _isRunAtStartUp;
        /// <summary>
        /// True while OnActivate copies stored values into the properties, so the setters skip
        /// dialogs, premium checks and most analytics but still save.
        /// </summary>
        private bool _isLoadingSettings = false;
        private string _selectedlocation;
        private bool _isSplitEnable;
        /// <summary>
        /// Starts true, so the first tab counts as selected until OnActivate recomputes it from
        /// Common.SettingsTabIndex.
        /// </summary>
        private bool _IsFirstItemSelected = true;

        private List<PelvaTec.Entity.Models.ProtocolModel> _protocols;
        private List<AutoConnectOptionModel> _autoconnectoptions;
        private List<LanguageModel> _Languages;

        /// <summary>
        /// These initial values are read from Common.UserSettings when the instance is built.
        /// OnActivate assigns them again through the setters, so changes made elsewhere since
        /// construction show up.
        /// </summary>
        private bool _isIksEnable = Common.UserSettings.IsIksEnable;
        private bool _isEnableNetworkAnalysis = Common.UserSettings.IsEnableNetworkAnalysis;
        private bool _IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;
        private bool _isAutoConnect = Common.UserSettings.AutoConnect;
        private bool _isShowMinimizeToTrayNotification = Common.UserSettings.IsShowMinimizeToTrayNotification;
        private int _numberOfSessions = Common.UserSettings.NumberOfSessions;
        private bool _isShowAlerts = Common.UserSettings.ShowAlerts;
        private bool _keepAtomServiceRunning = Common.UserSettings.KeepAtomServiceRunning;
        /// <summary>
        /// Unlike the neighbouring fields, auto-update lives in the application's
        /// Properties.Settings rather than in Common.UserSettings.
        /// </summary>
        private bool _isAutoUpdate = App.Properties.Settings.Default.AutoUpdate;
        private bool _isShowPingValues = Common.UserSettings.IsShowPingValues;
        private bool _IsAutomaticProtocol = Common.UserSettings.IsAutomaticProtocol;
        private bool _IsConnectToFallback = Common.UserSettings.IsConnectToFallback;
        /// <summary>
        /// Index of the selected settings tab: 1 means the protocol tab and 2 means the
        /// split-tunnel tab, as IsProtocolSelected and IsSplitSelected read it.
        /// </summary>
        private int _customSelectedItemIndex;
        /// <summary>
        /// Filled lazily by the BrowserLauncher property on first read.
        /// </summary>
        private IBrowserLauncher _BrowserLauncher;
        #endregion

        public QuickConnectViewModel QuickConnectViewModel { get; }

        #region Constructor
        /// <summary>
        /// DisplayName holds an icon asset path and DisplayItemName holds the menu label. Subscribe
        /// runs last, after every dependency is stored, because the Handle methods use the
        /// properties that rely on them.
        /// </summary>
        public SettingsViewModel(QuickConnectViewModel quickConnectViewModel, CountriesConnectViewModel countriesConnectViewModel, IEventAggregator events, IAtomService atomService, IMixpanelService mixpanelService, UpdateViewModel updateViewModel, ICommonProperties commonProperties)
        {
            UnreadNotificationCount = string.Empty;
            DisplayName = "/assets/hamburger/ic_menu_settings.png";
            DisplayItemName = "PREFERENCES";
            AutomationId = "ic_settings_menu";
            _events = events;
            _atomService = atomService;
            _updateViewModel = updateViewModel;
            _mixpanelService = mixpanelService;
            _countriesConnectViewModel = countriesConnectViewModel;
            QuickConnectViewModel = quickConnectViewModel;
            _commonProperties = commonProperties;
            _events.Subscribe(this);
        }
        #endregion

        /// <summary>
        /// Bound flag for the first tab. OnActivate sets it, and a plain setter with notification
        /// is enough because nothing else depends on it.
        /// </summary>
        public bool IsFirstItemSelected
        {
            get { return _IsFirstItemSelected; }
            set
            {
                _IsFirstItemSelected = value;
                NotifyOfPropertyChange(() => IsFirstItemSelected);
            }
        }

        /// <summary>
        /// Derived from CustomSelectedItemIndex with no field of its own, so that setter raises the
        /// change notification for it.
        /// </summary>
        public bool IsProtocolSelected
        {
            get
            {
                return CustomSelectedItemIndex == 1;
            }

        }

        public bool IsSplitSelected
        {
            get
            {
                return CustomSelectedItemIndex == 2;
            }

        }

        #region On Load
        /// <summary>
        /// Runs each time the screen is activated. It opens the requested tab, loads the stored
        /// settings under the loading flags, builds the protocol and auto-connect lists, and then
        /// refreshes the location lists in the background. Being async void, it returns to the
        /// caller at the first await while the rest continues.
        /// </summary>
        protected async override void OnActivate()
        {
            SettingViewLoad = true;
            // SettingsTabIndex is a requested tab, and -1 means none was requested. Example: an
            // index of 2 gives IsFirstItemSelected false and CustomSelectedItemIndex 2, so
            // IsSplitSelected becomes true. Both -1 and 0 count as the first tab.
            IsFirstItemSelected = Common.SettingsTabIndex < 1;

            // With -1 the tab index keeps whatever it was at the last activation.
            if (Common.SettingsTabIndex != -1) CustomSelectedItemIndex = Common.SettingsTabIndex;

            // The request is consumed here, so the next activation does not reopen the same tab.
            Common.SettingsTabIndex = -1;

            AtomModel.ActiveTab = TabScreen.Settings;
            // Publishes a non-error OnErrorMessage when the settings tab becomes active.
            await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
            // Disables the bound controls through EnableControls until loading finishes.
            IsLoading = true;

            // to check application run at starup.
            using (var rkApp = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {
                // Only a present entry under the executable name sets the flag. A missing entry
                // leaves IsRunAtStartup at its previous value.
                if (rkApp.GetValue(Common.ExeName) != null)
                {
                    // The setter also calls Common.RunAtStartup(true). Because the value is true,
                    // the Keep-service warning path is not taken.
                    IsRunAtStartup = true;
                }
            }

            BindAppLanguages();

            // Raised before the assignments below so that each setter loads silently: no premium
            // checks, no connected-state dialogs and no toggle analytics, although each setter
            // still calls SaveSettings.
            IsLoadingSettings = true;
            IsAutoConnect = Common.UserSettings.AutoConnect;
            IsShowMinimizeToTrayNotification = Common.UserSettings.IsShowMinimizeToTrayNotification;
            IsShowAlerts = Common.UserSettings.ShowAlerts;
            KeepAtomServiceRunning = Common.UserSettings.KeepAtomServiceRunning;
            IsIksEnable = Common.UserSettings.IsIksEnable;
            IsAutomaticProtocol = Common.UserSettings.IsAutomaticProtocol;
            IsConnectToFallback = Common.UserSettings.IsConnectToFallback;
            IsShowPingValues = Common.UserSettings.IsShowPingValues;
            IsEnableNetworkAnalysis = Common.UserSettings.IsEnableNetworkAnalysis;

            // The list already cached in AtomModel is preferred, and the service is asked only
            // when that list is null or empty.
            List<PelvaTec.Entity.Models.ProtocolModel> protocols = new List<PelvaTec.Entity.Models.ProtocolModel>();

            if (AtomModel.Protocols?.Count > 0)
            {
                protocols = AtomModel.Protocols;
            }
            else
            {
                protocols = await _atomService.GetProtocols();
            }

            // Fixes the combo order as IKEv2, WireGuard, UDP, TCP. Names are compared in lower
            // case, and First throws if any of the four names is absent from the source list.
            List<PelvaTec.Entity.Models.ProtocolModel> protocolsList = new List<PelvaTec.Entity.Models.ProtocolModel>();

            var ikev2Protocol = protocols.First(x => x.Name.ToLower() == "ikev2");
            protocolsList.Add(ikev2Protocol);

            ///<summary>
            /// Added wireguardProtocol Intentionally. to appear wireguard in connectspanel inside comboBoxProtocolsSelection    
            ///</summary>
            var wireguardProtocol = protocols.First(x => x.Name.ToLower() == "wireguard");
            protocolsList.Add(wireguardProtocol);

            var udpProtocol = protocols.First(x => x.Name.ToLower() == "udp");
            protocolsList.Add(udpProtocol);

            var tcpProtocol = protocols.First(x => x.Name.ToLower() == "tcp");
            protocolsList.Add(tcpProtocol);

            // Raises the notification so the protocol combo rebinds to the four-item list.
            Protocols = protocolsList;



            // Three fixed choices with Ids 1 to 3. Name and OptionSlug both come from the enum
            // description, and DisplayName comes from the localized resources.
            AutoConnectOptions = new List<AutoConnectOptionModel>
            {
                new AutoConnectOptionModel{ Id=1, DisplayName = App.Properties.Resources.AutoConnectOptionRecommendedLocation, Name=  AutoConnectOption.RecommendedLocation.GetEnumDescription(), OptionSlug = AutoConnectOption.RecommendedLocation.GetEnumDescription(), IsActive = true},
                new AutoConnectOptionModel{ Id=2, DisplayName = App.Properties.Resources.AutoConnectOptionRecentlyConnected, Name=  AutoConnectOption.RecentlyConnected.GetEnumDescription() , OptionSlug = AutoConnectOption.RecentlyConnected.GetEnumDescription(), IsActive = true},
                new AutoConnectOptionModel{ Id=3, DisplayName= App.Properties.Resources.AutoConnectOptionSpecificLocation, Name=  AutoConnectOption.SpecificLocation.GetEnumDescription(), OptionSlug = AutoConnectOption.SpecificLocation.GetEnumDescription(), IsActive = true}
            };

            // Matches the stored option by Name, ignoring case. The setter writes the match back
            // (or null if nothing matches), re-evaluates IsEnableSpecificLocationSelection and
            // saves.
            SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedAutoConnectOption.Name.ToLower());

            // In automatic mode the combo shows IKEv2. Because SettingViewLoad is set, the
            // SelectedProtocol setter only stores IKEv2, or the dialed protocol when one is known,
            // and sets protoselection to "automatic" without reloading locations.
            if (IsAutomaticProtocol)
            {
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == "ikev2");
                // Runs the setter again with loading flags set, which re-notifies
                // IsEnableProtocolSelection and saves. The protoselection branch is skipped
                // because the line above already set "automatic".
                IsAutomaticProtocol = true;
            }
            else
            {
                // In manual mode the list entry is picked by the stored protocol's name, ignoring
                // case, and then stored again through the setter.
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedProtocol.Name.ToLower());
            }

            // A null list is replaced by an empty one so the collection below and the split-tunnel
            // view never see null.
            if (Common.UserSettings.SelectedApps == null)
            {
                Common.UserSettings.SelectedApps = new List<ApplicationListModel>();
            }

            // The setter also copies Common.UserSettings.SelectedApps into
            // AtomModel.SelectedAppsForSplit.
            Applications = new BindableCollection<ApplicationListModel>(Common.UserSettings.SelectedApps);
            IsSplitEnable = Common.UserSettings.IsSplitEnable;

            // The flags are cleared only after every assignment, so edits the user makes later go
            // through the full premium and connection checks.
            IsLoading = false;
            IsLoadingSettings = false;
            SettingViewLoad = false;


            // Started and not awaited, so activation finishes while the country and city lists for
            // the stored protocol refresh. A missing stored protocol passes a null name.
            Task.Run(() =>
            {
                AtomModel.Countries = _atomService.GetAtomCountriesByProtocolSync(Common.UserSettings.SelectedProtocol?.Name);
                AtomModel.Cities = _atomService.GetCitiesByProtocolSync(Common.UserSettings.SelectedProtocol?.Name);
            });

            // Reading this property has side effects: it may replace the stored auto-connect
            // location, set SelectedLocation and save. The notification makes the binding read it
            // with the loaded settings.
            NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
        }
        #endregion

  

        /// <summary>
        /// A missing login reply or body counts as freemium (true), so premium-only options stay
        /// restricted until a reply says otherwise.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            IsFreemium = Common.loginReply?.body?.IsFreemium ?? true;
            base.OnViewLoaded(view);
        }

        #region Bind Properties
        /// <summary>
        /// EnableControls is the inverse of this flag and has no field of its own, so both
        /// notifications are raised here.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => EnableControls);
            }
        }

        /// <summary>
        /// A plain flag with no persistence. The SelectedProtocol setter is the only shown code
        /// that sets it, and IsSplitEnable is the only shown code that reads it.
        /// </summary>
        public bool IsFromWireGuard
        {
            get { return _isFromWireGuard; }
            set
            {
                _isFromWireGuard = value;
                NotifyOfPropertyChange(() => IsFromWireGuard);
            }
        }

        /// <summary>
        /// The setter mirrors Common.UserSettings.SelectedApps, not the assigned collection, into
        /// AtomModel. The two differ when a message hands over a new collection.
        /// </summary>
        public BindableCollection<ApplicationListModel> Applications
        {
            get { return _applications; }
            set
            {
                _applications = value; NotifyOfPropertyChange(() => Applications);
                AtomModel.SelectedAppsForSplit = Common.UserSettings.SelectedApps;
            }
        }

        /// <summary>
        /// Every assignment, including the one during loading, calls Common.RunAtStartup with the
        /// new value. Turning startup off while KeepAtomServiceRunning is on shows a warning and
        /// switches that option off as well, and that setter saves the settings.
        /// </summary>
        public bool IsRunAtStartup
        {
            get { return _isRunAtStartUp; }
            set
            {
                _isRunAtStartUp = value;
                if (!value && KeepAtomServiceRunning)
                {
                    MessageBoxExtended.Show("Disabling this option will also disable \"Keep Atom Service Running\"",
                                        App.Properties.Resources.Warning, MessageBoxButton.OK, App.Properties.Resources.Warning, false, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                    KeepAtomServiceRunning = false;
                    NotifyOfPropertyChange(() => KeepAtomServiceRunning);
                }
                NotifyOfPropertyChange(() => IsRunAtStartup);
                Common.RunAtStartup(_isRunAtStartUp);
            }
        }

        public bool IsLoadingSettings
        {
            get { return _isLoadingSettings; }
            set
            {
                _isLoadingSettings = value;
                NotifyOfPropertyChange(() => IsLoadingSettings);
            }
        }

        /// <summary>
        /// Display text for the auto-connect location. It is set from the location message and from
        /// the checks in IsEnableSpecificLocationSelection, and it is never persisted here.
        /// </summary>
        public string SelectedLocation
        {
            get { return _selectedlocation; }
            set
            {
                _selectedlocation = value;
                NotifyOfPropertyChange(() => SelectedLocation);
            }
        }

        /// <summary>
        /// The getter copies the field into AtomModel on every read, so the shared state follows
        /// what the UI shows. The setter refuses changes while connected or connecting, then stores
        /// the value, saves it and reports it to analytics only outside loading.
        /// </summary>
        public bool IsIksEnable
        {
            get
            {
                AtomModel.IsIksEnable = _isIksEnable;
                return _isIksEnable;
            }
            set
            {
                // The nested if means ValidatePremium runs only outside loading, and it is given
                // the requested value. A false result drops the change without notifying.
                if (!SettingViewLoad && !IsLoadingSettings) if (!Common.ValidatePremium(value)) return;

                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        ShowDisconnectVPNMetroWindow(App.Properties.Resources.IKSDisconnectVPN,
                                                     App.Properties.Resources.Caution);
                        return;
                    }
                }

                // The order matters: the field is set first, then the UI is notified, then the
                // value is persisted and mirrored. AtomModel takes the value back from
                // UserSettings.
                _isIksEnable = value;
                NotifyOfPropertyChange(() => IsIksEnable);
                Common.UserSettings.IsIksEnable = _isIksEnable;
                AtomModel.IsIksEnable = Common.UserSettings.IsIksEnable;
                Common.SaveSettings(true);
                if (!IsLoadingSettings)
                {
                    var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("status", _isIksEnable ? "Enabled" : "Disabled");
                    _mixpanelService.FireEvent(MixpanelEvents.app_toggle_iks, AtomModel.HostingID, properties);
                }
            }
        }

        /// <summary>
        /// Has no premium or connection guard, so it can be toggled even while a connection is up.
        /// </summary>
        public bool IsEnableNetworkAnalysis
        {
            get
            {
                AtomModel.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                return _isEnableNetworkAnalysis;
            }
            set
            {
                _isEnableNetworkAnalysis = value;
                NotifyOfPropertyChange(() => IsEnableNetworkAnalysis);
                AtomModel.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                Common.UserSettings.IsEnableNetworkAnalysis = _isEnableNetworkAnalysis;
                Common.SaveSettings(true);
            }
        }

        public bool Is64BitOS => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Unlike the other toggles, the getter reads Common.UserSettings directly rather than the
        /// field, and mirrors that value into AtomModel on each read.
        /// </summary>
        public bool IsSameExperienceCheckEnable
        {
            get
            {
                AtomModel.IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;
                return Common.UserSettings.IsSameExperienceCheckEnable;
            }
            set
            {
                // Outside loading, any change while connected or connecting is refused with a
                // dialog, and nothing is saved.
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        ShowDisconnectVPNMetroWindow(App.Properties.Resources.SettingsDisconnectVPN,
                                                    App.Properties.Resources.Warning);
                        return;
                    }
                }

                _IsSameExperienceCheckEnable = value;
                // The toggle is also stored as RandomBit, with true giving 1 and false giving 0,
                // in both AtomModel and the user settings.
                if (_IsSameExperienceCheckEnable)
                {
                    AtomModel.RandomBit = 1;
                    Common.UserSettings.RandomBit = 1;
                }
                else
                {
                    AtomModel.RandomBit = 0;
                    Common.UserSettings.RandomBit = 0;
                }
                NotifyOfPropertyChange(() => IsSameExperienceCheckEnable);
                Common.UserSettings.IsSameExperienceCheckEnable = _IsSameExperienceCheckEnable;
                AtomModel.IsSameExperienceCheckEnable = Common.UserSettings.IsSameExperienceCheckEnable;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Shows a single OK dialog with the given text and caption. The trailing flags are passed
        /// to MessageBoxExtended exactly as in the other dialogs in this class.
        /// </summary>
        public void ShowDisconnectVPNMetroWindow(string message, string caption)
        {
            MessageBoxExtended.Show(message, caption, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.OK, "", true, false, false, false, false, false, false);
        }

        /// <summary>
        /// Shown by IsSplitEnable when the stored protocol is a manually chosen WireGuard.
        /// </summary>
        public void ShowSplitProtocolWarningWindow()
        {
            MessageBoxExtended.Show(App.Properties.Resources.splitenableprotocolwarning, "Alert", MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
        }

        /// <summary>
        /// Auto-connect is validated as premium with the requested value, outside loading only. The
        /// two notifications refresh the dependent option combo and the specific-location check.
        /// </summary>
        public bool IsAutoConnect
        {
            get { return _isAutoConnect; }
            set
            {
                if (!SettingViewLoad && !IsLoadingSettings) if (!Common.ValidatePremium(value)) return;
                _isAutoConnect = value;
                NotifyOfPropertyChange(() => IsAutoConnect);
                NotifyOfPropertyChange(() => IsEnableAutoConnectOption);
                NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
                Common.UserSettings.AutoConnect = _isAutoConnect;
                Common.SaveSettings(true);
            }
        }

        public bool IsShowMinimizeToTrayNotification
        {
            get { return _isShowMinimizeToTrayNotification; }
            set
            {
                _isShowMinimizeToTrayNotification = value;
                NotifyOfPropertyChange(() => IsShowMinimizeToTrayNotification);
                Common.UserSettings.IsShowMinimizeToTrayNotification = _isShowMinimizeToTrayNotification;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Stores and saves the value without raising a change notification.
        /// </summary>
        public int NumberOfSessions
        {
            get { return _numberOfSessions; }
            set
            {
                _numberOfSessions = value;
    
                    Common.UserSettings.NumberOfSessions = _numberOfSessions;
                    Common.SaveSettings(true);
                
            }
        }

        /// <summary>
        /// Persists the alert preference straight into Common.UserSettings.ShowAlerts and saves it.
        /// </summary>
        public bool IsShowAlerts
        {
            get { return _isShowAlerts; }
            set
            {
                _isShowAlerts = value;
                NotifyOfPropertyChange(() => IsShowAlerts);
                Common.UserSettings.ShowAlerts = _isShowAlerts;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Can also be turned off indirectly by IsRunAtStartup when startup is disabled.
        /// </summary>
        public bool KeepAtomServiceRunning
        {
            get { return _keepAtomServiceRunning; }
            set
            {
                _keepAtomServiceRunning = value;
                NotifyOfPropertyChange(() => KeepAtomServiceRunning);
                Common.UserSettings.KeepAtomServiceRunning = _keepAtomServiceRunning;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Persistence is delegated to AutoUpdate, which writes this property to the application
        /// settings file.
        /// </summary>
        public bool IsAutoUpdate
        {
            get { return _isAutoUpdate; }
            set
            {
                _isAutoUpdate = value;
                NotifyOfPropertyChange(() => IsAutoUpdate);
                AutoUpdate();
            }
        }

        /// <summary>
        /// Unlike its neighbours, this setter saves first and notifies last.
        /// </summary>
        public bool IsShowPingValues
        {
            get { return _isShowPingValues; }
            set
            {
                _isShowPingValues = value;
                Common.UserSettings.IsShowPingValues = value;
                Common.SaveSettings(true);
                NotifyOfPropertyChange(() => IsShowPingValues);
            }
        }

        /// <summary>
        /// The setter applies three gates in order: the premium check, the refusal while connected
        /// or connecting (skipped when IsFromWireGuard is set), and the WireGuard block. All three
        /// apply only outside loading.
        /// </summary>
        public bool IsSplitEnable
        {
            get
            {
                AtomModel.IsSplitEnable = _isSplitEnable;
                return _isSplitEnable;
            }
            set
            {
                if (!SettingViewLoad && !IsLoadingSettings) if (!Common.ValidatePremium(value)) return;

                if (!SettingViewLoad && !IsLoadingSettings)
                {
                    if (AtomModel.IsConnected || AtomModel.IsConnecting)
                    {
                        if (!IsFromWireGuard)
                        {
                            ShowDisconnectVPNMetroWindow(App.Properties.Resources.SettingsDisconnectVPN,
                                                        App.Properties.Resources.Caution);
                            return;
                        }
                    }
                }
                if (!SettingViewLoad && !IsLoadingSettings)
                {
                    // Blocks any change while the stored protocol slug is WireGuard and automatic
                    // mode is off. During the WireGuard consent flow in SelectedProtocol the
                    // stored protocol is still the previous one, so that call gets through.
                    if (Common.UserSettings?.SelectedProtocol?.ProtocolSlug?.ToLower() == "wireguard" && !IsAutomaticProtocol)
                    {
                        ShowSplitProtocolWarningWindow();
                        return;
                    }
                }
                _isSplitEnable = value;
                NotifyOfPropertyChange(() => IsSplitEnable);
                // previous_state is read from UserSettings before the value is written back, so
                // the event carries both the old and the new state. It fires on every accepted
                // change, including during loading.
                var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                properties.Add("previous_state", Common.UserSettings.IsSplitEnable);
                properties.Add("current_state", _isSplitEnable);
                _mixpanelService.FireEvent(MixpanelEvents.app_toggle_split, AtomModel.HostingID, properties);
                Common.UserSettings.IsSplitEnable = _isSplitEnable;
                Common.SaveSettings(true);
                AtomModel.IsSplitEnable = Common.UserSettings.IsSplitEnable;
            }
        }

        /// <summary>
        /// Set true only for the duration of OnActivate. The setters combine it with
        /// IsLoadingSettings to tell loading apart from user edits.
        /// </summary>
        public bool SettingViewLoad { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Writes IsAutoUpdate into the application settings and saves them at once.
        /// </summary>
        public void AutoUpdate()
        {
            App.Properties.Settings.Default.AutoUpdate = IsAutoUpdate;
            App.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens the fixed acknowledgement page through BrowserHelper.
        /// </summary>
        public void ViewAcknowledgements()
        {
            BrowserHelper.OpenBrowser("", "https://www.vendor.example/vpn-acknowledgement/", true);
        }

        /// <summary>
        /// Resets the preferences to their defaults after confirmation. It refuses while connected
        /// or connecting. The clear button of the YesNo dialog comes back as MessageBoxResult.OK,
        /// which this method compares against.
        /// </summary>
        public async void ClearPreference()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(App.Properties.Resources.SettingsDisconnectVPN, App.Properties.Resources.Warning, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                return;
            }
            
            var result = MessageBoxExtended.Show(App.Properties.Resources.ClearPreferenceMessage, App.Properties.Resources.Caution, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Clear, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);

            if (result == MessageBoxResult.OK)
            {
                // Each assignment runs its full setter, because the loading flags are false here.
                // The new values are persisted one by one, and IsAutoConnect = false is passed to
                // ValidatePremium(false).
                IsRunAtStartup = true;
                IsAutoConnect = false;
                IsShowMinimizeToTrayNotification = true;
                IsShowAlerts = true;
                KeepAtomServiceRunning = true;
                IsAutoUpdate = true;
                IsIksEnable = false;
                IsAutomaticProtocol = true;
                IsConnectToFallback = true;
                IsSplitEnable = false;
                IsShowPingValues = true;
                // These are static values on ConnectionStatus, cleared together with the stored
                // preferences.
                App.Models.ConnectionStatus.IsFriendReffered = false;
                App.Models.ConnectionStatus.DoAchieved = 0;
                App.Models.ConnectionStatus.IsFeedbackGiven = false;
                App.Models.ConnectionStatus.LastConnected = "";
                App.Models.ConnectionStatus.ConnectedCountry = "";
                // An empty collection clears the split-tunnel app list shown in the UI.
                Applications = new BindableCollection<ApplicationListModel>();
                // Must finish before the next two lines, which read the stored protocol and
                // auto-connect option back out of the reset settings.
                await Common.ClearPreference();
                // Goes through the SelectedProtocol setter's full path, reloading location lists
                // for the reset protocol.
                SelectedProtocol = Protocols.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedProtocol.Name.ToLower());
                SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault(x => x.Name.ToLower() == Common.UserSettings.SelectedAutoConnectOption.Name.ToLower());
                Common.RemoveRecentsFromTrayOnLogout();
                // The flag asks listeners of OnClearPreference to reset their country view state
                // too.
                await _events.PublishOnUIThreadAsync(new OnClearPreference { ClearCountryViewModelProps = true });
            }
        }

        /// <summary>
        /// Holds the four-entry combo list built in OnActivate. SelectedProtocol searches it by
        /// slug.
        /// </summary>
        public List<PelvaTec.Entity.Models.ProtocolModel> Protocols
        {
            get { return _protocols; }
            set { _protocols = value; NotifyOfPropertyChange(() => Protocols); }
        }

        public List<AutoConnectOptionModel> AutoConnectOptions
        {
            get { return _autoconnectoptions; }
            set { _autoconnectoptions = value; NotifyOfPropertyChange(() => AutoConnectOptions); }
        }

        public List<LanguageModel> Languages
        {
            get { return _Languages; }
            set
            {
                _Languages = value;
                NotifyOfPropertyChange(() => Languages);
            }
        }

        /// <summary>
        /// The getter derives the selection from Common.AppLanguage. If the user declines the
        /// change, the notification makes the combo show the current language again.
        /// </summary>
        public LanguageModel SelectedLanguage
        {
            get => Languages?.FirstOrDefault(x => x.CultureCode.Equals(Common.AppLanguage));
            set
            {
                SetAppLanguage(value);                
                NotifyOfPropertyChange(() => SelectedLanguage);
            }
        }

        /// <summary>
        /// Switching between automatic and manual protocol selection. ValidatePremium receives
        /// !value, so turning automatic off counts as the premium action. Example: unchecking
        /// automatic calls ValidatePremium(true).
        /// </summary>
        public bool IsAutomaticProtocol
        {
            get { return _IsAutomaticProtocol; }
            set
            {
                if (!SettingViewLoad && !IsLoadingSettings) if (!Common.ValidatePremium(!value)) return;
                // Outside loading, any change while connecting or connected is refused, and the
                // message text depends on which of the two states applies.
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnecting || AtomModel.IsConnected)
                    {

                        ShowDisconnectVPNMetroWindow(AtomModel.IsConnected ? App.Properties.Resources.SettingsDisconnectVPN : App.Properties.Resources.SettingsDisconnectVPNOnConnecting,
                                                     App.Properties.Resources.Warning);
                        return;
                    }
                }

                // Moving to manual asks for confirmation unless a deep-link action hides popups.
                // Cancel leaves the old mode untouched.
                if (!IsLoadingSettings && (!value && !_commonProperties.IsHidePopupsForDeepLinkActions))
                {
                    var resultAutomaticProtocol = MessageBoxExtended.Show(App.Properties.Resources.ManualProtocolWarning,
                                        App.Properties.Resources.Caution, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Proceed, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);
                    if (resultAutomaticProtocol == MessageBoxResult.Cancel)
                        return;
                }
                else if (!IsLoadingSettings && value)
                {

                    if (AtomModel.IsConnected && !_commonProperties.IsHidePopupsForDeepLinkActions)
                    {
                        var resultAutomaticProtocol = MessageBoxExtended.Show(App.Properties.Resources.ManualProtocolSwitchWarning,
                                        App.Properties.Resources.Warning, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Reconnect, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);

                        if (resultAutomaticProtocol == MessageBoxResult.Cancel)
                            return;

                        if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
                        {
                            MessageBoxExtended.Show(
                                            App.Properties.Resources
                                                .ConnectionOverConnectionErrorMessageWithSplitTunneling,
                                            App.Properties.Resources.Connection, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                            return;
                        }
                        LocationModel location = new LocationModel();
                        if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName))
                        {
                            AtomModel.connectingFrom = ConnectingFrom.Recent;
                            AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName).FirstOrDefault().CopyProperties(location);
                            location.IsCity = true;
                            _countriesConnectViewModel.ConnectLocationFromSidePanel(location, ConnectedTo.QuickConnect, true,true);
                        }
                        else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName))
                        {
                            AtomModel.connectingFrom = ConnectingFrom.Country;

                            AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName).FirstOrDefault().CopyProperties(location);
                            _countriesConnectViewModel.ConnectLocationFromSidePanel(location, ConnectedTo.QuickConnect, true,true);
                        }
                        else
                            QuickConnectViewModel.Connect(true);
                    }
                }

                // Entering automatic mode while protoselection names a concrete protocol marks it
                // "automatic", requests a location reload and stores an empty protocol model.
                // Leaving automatic mode re-runs the SelectedProtocol setter with the stored
                // protocol.
                _IsAutomaticProtocol = value;
                if (_IsAutomaticProtocol && !string.IsNullOrEmpty(AtomModel.protoselection) && AtomModel.protoselection.ToLower() != "automatic")
                {
                    AtomModel.protoselection = "automatic";
                    Common.ReloadLocations = true;
                    Common.UserSettings.SelectedProtocol = new PelvaTec.Entity.Models.ProtocolModel();
                }
                else if (!_IsAutomaticProtocol)
                {
                    // Reassigning through the setter reloads the country, city and channel lists
                    // for the stored protocol now that it is chosen manually.
                    SelectedProtocol = Common.UserSettings.SelectedProtocol;
                }
                NotifyOfPropertyChange(() => IsAutomaticProtocol);
                NotifyOfPropertyChange(() => IsEnableProtocolSelection);
                Common.UserSettings.IsAutomaticProtocol = _IsAutomaticProtocol;
                Common.SaveSettings(true);
                // Raised last so that the combo reads the stored protocol after it has been
                // cleared or reapplied above.
                NotifyOfPropertyChange(() => SelectedProtocol);
            }
        }

        /// <summary>
        /// Only blocked while a connection is in progress, unlike the other guarded toggles, which
        /// also block while connected.
        /// </summary>
        public bool IsConnectToFallback
        {
            get { return _IsConnectToFallback; }
            set
            {
                if (!IsLoadingSettings && AtomModel.IsConnecting)
                {
                    ShowDisconnectVPNMetroWindow(App.Properties.Resources.SettingsDisconnectVPNOnConnecting,
                                                App.Properties.Resources.Warning);
                    return;
                }
                // Because of the short-circuit, the confirmation dialog appears only outside
                // loading and only when turning the option off. Cancel keeps the option on.
                if (!IsLoadingSettings && (!value && MessageBoxExtended.Show(App.Properties.Resources.FallbackWarning,
                                        App.Properties.Resources.Warning, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Proceed, App.Properties.Resources.Cancel, true,false,false,false,false, false,false) ==
                    MessageBoxResult.Cancel))
                    return;
                _IsConnectToFallback = value;
                NotifyOfPropertyChange(() => IsConnectToFallback);
                Common.UserSettings.IsConnectToFallback = _IsConnectToFallback;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// The inverse of automatic mode. It has no field, so the IsAutomaticProtocol setter
        /// notifies it.
        /// </summary>
        public bool IsEnableProtocolSelection
        {
            get { return !IsAutomaticProtocol; }
        }

        /// <summary>
        /// Mirrors IsAutoConnect and is notified from that setter.
        /// </summary>
        public bool IsEnableAutoConnectOption
        {
            get { return IsAutoConnect; }
        }

        /// <summary>
        /// Despite being a getter, this checks the stored auto-connect location against the current
        /// protocol's country or city lists. If the location is missing or unknown, it replaces it
        /// with a copy of AtomModel.FastestLocation and saves. Example: a stored city absent from
        /// AtomModel.Cities is replaced, SelectedLocation becomes the fastest location's City.Name,
        /// and the result is true only if the option is SpecificLocation and auto-connect is on.
        /// </summary>
        public bool IsEnableSpecificLocationSelection
        {
            get
            {
                if (Common.UserSettings.SelectedAutoConnectOption != null)
                {
                    if (!string.IsNullOrEmpty(Common.UserSettings.SelectedAutoConnectOption.Name))
                    {
                        // Countries are searched for a country entry and cities for a city entry,
                        // matched by exact Name.
                        bool isProtocolSpecifcLocation;

                        var location = new LocationModel();

                        if (Common.UserSettings.AutoConnectSelectedLocation != null && !string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.Name))
                        {
                            // We need to check in "SelectedLocation" if atom sends wrong protocol specific.
                            if (!Common.UserSettings.AutoConnectSelectedLocation.IsCity)
                            {
                                isProtocolSpecifcLocation = AtomModel.Countries.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);
                            }
                            else
                            {
                                isProtocolSpecifcLocation = AtomModel.Cities.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);
                            }

                            if (isProtocolSpecifcLocation)
                            {
                                // The location is still valid for this protocol, so it is only
                                // displayed, with its slug form.
                                SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.DisplayNameWithSlug;
                            }
                            else
                            {
                                AtomModel.FastestLocation.CopyProperties(location);
                                Common.UserSettings.AutoConnectSelectedLocation = location;
                                if (Common.UserSettings.AutoConnectSelectedLocation != null)
                                {
                                    if (!string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.City.Name))
                                    {
                                        SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.City.Name;
                                    }
                                }

                            }
                        }
                        else
                        {
                            // With no stored location at all, the fastest location is adopted the
                            // same way as for an unknown one.
                            AtomModel.FastestLocation.CopyProperties(location);
                            Common.UserSettings.AutoConnectSelectedLocation = location;

                            if (Common.UserSettings.AutoConnectSelectedLocation != null)
                            {
                                if (!string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.City.Name))
                                {
                                    SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.City.Name;
                                }
                            }
                        }
                        // Saves whenever an option name is stored, even when nothing changed.
                        Common.SaveSettings(true);
                        if (Common.UserSettings.SelectedAutoConnectOption.Name == AutoConnectOption.SpecificLocation.GetEnumDescription() && IsAutoConnect)
                            return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// The getter matches the stored protocol by slug, so it returns null when nothing is
        /// stored or no list entry shares the slug. The setter persists the choice, reloads
        /// locations and handles the WireGuard consent and the auto-connect location warning.
        /// </summary>
        public PelvaTec.Entity.Models.ProtocolModel SelectedProtocol
        {
            get
            {
                return Protocols?.FirstOrDefault(x => x.ProtocolSlug == Common.UserSettings.SelectedProtocol?.ProtocolSlug);
            }
            set
            {
                if (!IsLoadingSettings)
                {
                    if (AtomModel.IsConnecting || AtomModel.IsConnected)
                    {

                        ShowDisconnectVPNMetroWindow(AtomModel.IsConnected ? App.Properties.Resources.SettingsDisconnectVPN : App.Properties.Resources.SettingsDisconnectVPNOnConnecting,
                                                     App.Properties.Resources.Warning);
                        return;
                    }
                }

                // Kept so that each cancel path below can restore the stored protocol.
                var previousProtocol = Common.UserSettings.SelectedProtocol;

                // Choosing any other protocol resets the consent flag, so a later switch back to
                // WireGuard asks again.
                if (value != null && value.Name.ToLower() != "wireguard")
                    AtomModel.WireguardConsentFlag = false;

                // The consent prompt appears only when WireGuard is chosen manually, no consent is
                // on record, the view is not loading, the stored slug differs and popups are not
                // hidden. The flag is set before the dialog.
                if (value?.Name.ToLower() == "wireguard" && !_IsAutomaticProtocol && !AtomModel.WireguardConsentFlag && !SettingViewLoad && Common.UserSettings.SelectedProtocol.ProtocolSlug.ToLower() != value.ProtocolSlug.ToLower() && !_commonProperties.IsHidePopupsForDeepLinkActions)
                {
                    AtomModel.WireguardConsentFlag = true;
                    MessageBoxResult result = MessageBoxResult.None;

                    if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
                    {
                        result = MessageBoxExtended.Show(App.Properties.Resources.WireGuardSplitTunnelCaution, App.Properties.Resources.Caution,
                                        MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                        if (result == MessageBoxResult.OK)
                        {
                            AtomModel.WireguardConsentFlag = false;
                            Common.UserSettings.SelectedProtocol = previousProtocol;
                            return;
                        }
                    }
                    else
                    {
                        result = MessageBoxExtended.Show(App.Properties.Resources.WireGuardSelectionWarning, App.Properties.Resources.WireGuardSelectionWarningTitle,
                                            MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Proceed, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);

                        // Proceeding turns split tunnelling off. IsFromWireGuard wraps that call
                        // so the connected-state refusal in IsSplitEnable is skipped.
                        if (result == MessageBoxResult.OK)
                        {
                            IsFromWireGuard = true;
                            IsSplitEnable = false;
                            IsFromWireGuard = false;
                        }
                    }

                   
                    // Cancel clears the consent flag and restores the previous protocol.
                    if (result == MessageBoxResult.Cancel)
                    {
                        AtomModel.WireguardConsentFlag = false;
                        Common.UserSettings.SelectedProtocol = previousProtocol;
                        return;
                    }
                }

                if (value != null)
                {
                    // Outside view loading, the new protocol is stored first, because the service
                    // calls below read its Name. Countries and channels are always reloaded, while
                    // cities are reloaded only when some recent location is a city.
                    if (!SettingViewLoad)
                    {
                        Common.UserSettings.SelectedProtocol = value;
                        AtomModel.Countries = _atomService.GetAtomCountriesByProtocolSync(Common.UserSettings.SelectedProtocol.Name);
                        if (AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0)
                        {
                            if (AtomModel.LocationsRecent.Any(x => x != null && x.IsCity))
                            {
                                AtomModel.Cities = _atomService.GetCitiesByProtocolSync(Common.UserSettings.SelectedProtocol.Name);
                            }
                        }
                        AtomModel.Channels = _atomService.GetChannelsByProtocolSync(Common.UserSettings.SelectedProtocol.Name);
                        // Runs after the channel list is replaced, so the colour coding applies to
                        // the new channels.
                        Common.ApplyColorCodeToChannels();
                        var isCurrentSelectionExist = false;

                        // Checks that the auto-connect location still exists for the new protocol,
                        // searching countries or cities by exact Name.
                        if (Common.UserSettings.AutoConnectSelectedLocation != null)
                        {
                            if (!string.IsNullOrEmpty(Common.UserSettings.AutoConnectSelectedLocation.Name))
                            {
                                // We need to check in "SelectedLocation" if atom sends wrong protocol specific.

                                if (!Common.UserSettings.AutoConnectSelectedLocation.IsCity)
                                {
                                    isCurrentSelectionExist = AtomModel.Countries.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);
                                }
                                else
                                {
                                    isCurrentSelectionExist = AtomModel.Cities.Any(x => x.Name == Common.UserSettings.AutoConnectSelectedLocation.Name);
                                }


                                if (!isCurrentSelectionExist)
                                {
                                    // Warns only when the option is SpecificLocation, replacing
                                    // "$$" in the message with the protocol slug. Proceeding
                                    // switches to the first option (Id 1), and Cancel restores the
                                    // previous protocol.
                                    if (Common.UserSettings.SelectedAutoConnectOption.Name == AutoConnectOption.SpecificLocation.GetEnumDescription())
                                    {
                                        var result = MessageBoxExtended.Show(App.Properties.Resources.AutoConnectOnLaunchWarningMessage.Replace("$$", Common.UserSettings.SelectedProtocol.ProtocolSlug), App.Properties.Resources.Warning,
                                        MessageBoxButton.YesNo, App.Properties.Resources.Warning, false, App.Properties.Resources.Proceed, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);

                                        if (result == MessageBoxResult.Cancel)
                                        {
                                            Common.UserSettings.SelectedProtocol = previousProtocol;
                                            return;
                                        }
                                        else
                                        {                                            
                                            SelectedAutoConnectOption = AutoConnectOptions.FirstOrDefault();
                                        }
                                    }
                                }
                            }
                        }
                        // Called after the lists are refreshed so the recent locations reflect the
                        // new protocol.
                        Common.SetProtocolSupportedBitInRecentLocation();
                    }
                    // Stored again unconditionally, because during loading the block above was
                    // skipped.
                    Common.UserSettings.SelectedProtocol = value;

                    // A manual choice that differs from the last protoselection requests both a
                    // location reload and a fastest-server load. Example: protoselection "udp" and
                    // choosing TCP sets both flags, while choosing UDP again sets ReloadLocations
                    // false.
                    if (!IsAutomaticProtocol && !string.IsNullOrEmpty(AtomModel.protoselection) && !string.IsNullOrEmpty(Common.UserSettings.SelectedProtocol.Name.ToLower()) && AtomModel.protoselection.ToLower() != Common.UserSettings.SelectedProtocol.Name.ToLower())
                    {
                        Common.ReloadLocations = true;
                        Common.LoadFastestServer = true;
                    }
                    else
                    {
                        Common.ReloadLocations = false;
                    }

                    // Automatic mode overrides this to "automatic" and, when a dialed protocol is
                    // known, stores the list entry with that slug instead of the chosen one.
                    AtomModel.protoselection = Common.UserSettings.SelectedProtocol.Name;

                    if (IsAutomaticProtocol)
                    {
                        AtomModel.protoselection = "automatic";
                        if (!string.IsNullOrEmpty(AtomModel.DialedProtocolForConnectionDetails))
                        {
                            Common.UserSettings.SelectedProtocol = Protocols?.FirstOrDefault(x => x.ProtocolSlug == AtomModel.DialedProtocolForConnectionDetails);
                        }
                    }

                    // Saves both the settings and the recent locations after all adjustments, and
                    // only then notifies the combo.
                    Common.SaveSettings(true);
                    Common.SaveRecentLocation();
                    NotifyOfPropertyChange(() => SelectedProtocol);

                    if (!IsLoadingSettings && value.Name != "Automatic" && value != previousProtocol && AtomModel.IsConnected && !_commonProperties.IsHidePopupsForDeepLinkActions)
                    {
                        var result = MessageBoxExtended.Show(App.Properties.Resources.ManualProtocolSwitchWarning,
                                        App.Properties.Resources.Warning, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.Reconnect, App.Properties.Resources.Cancel, true,false,false,false,false, false,false);

                        if (result == MessageBoxResult.Cancel)
                        {
                            Common.UserSettings.SelectedProtocol = previousProtocol;
                            return;
                        }

                        if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
                        {
                            MessageBoxExtended.Show(
                                            App.Properties.Resources
                                                .ConnectionOverConnectionErrorMessageWithSplitTunneling,
                                            App.Properties.Resources.Connection, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                            return;
                        }

                        LocationModel location = new LocationModel();
                        if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName))
                        {
                            AtomModel.connectingFrom = ConnectingFrom.Recent;
                            AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName).FirstOrDefault().CopyProperties(location);
                            location.IsCity = true;
                            _countriesConnectViewModel.ConnectLocationFromSidePanel(location, ConnectedTo.QuickConnect, true,true);
                            return;
                        }
                        else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName))
                        {
                            AtomModel.connectingFrom = ConnectingFrom.Country;
                            AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName).FirstOrDefault().CopyProperties(location);
                            _countriesConnectViewModel.ConnectLocationFromSidePanel(location, ConnectedTo.QuickConnect, true,true);
                            return;
                        }

                        QuickConnectViewModel.Connect(true);
                    }
                }


            }
        }

        /// <summary>
        /// Has no field and reads and writes Common.UserSettings directly. The specific-location
        /// check is notified first, which re-validates the stored location through its getter.
        /// </summary>
        public AutoConnectOptionModel SelectedAutoConnectOption
        {
            get { return Common.UserSettings.SelectedAutoConnectOption; }
            set
            {
                Common.UserSettings.SelectedAutoConnectOption = value;
                NotifyOfPropertyChange(() => IsEnableSpecificLocationSelection);
                NotifyOfPropertyChange(() => SelectedAutoConnectOption);
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Shows the specific-location picker as a modal dialog between two overlay messages.
        /// ShowDialog blocks until the dialog closes, so the overlay is hidden only afterwards.
        /// </summary>
        public async void ChangeLocation()
        {
            WindowManager _windowManager = new WindowManager();
            SpecificLocationViewModel locationSelection =
                IoC.Get<SpecificLocationViewModel>();

            // WindowManager applies each property of this expando to the dialog window by name.
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ResizeMode = ResizeMode.NoResize;
            settings.ShowInTaskbar = false;
            settings.WindowStyle = WindowStyle.None;
            settings.setCanceledOnTouchOutside = true;
            settings.Background = Brushes.Transparent;
            settings.AllowsTransparency = true;

            await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = true });
            _windowManager.ShowDialog(locationSelection, null, settings);
            await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = false });
        }

        /// <summary>
        /// A second entry point that opens the same split-tunnel app dialog as ModifyApp.
        /// </summary>
        public async void ModifyAppWithTextLabel()
        {
            ModifyApp();
        }

        /// <summary>
        /// Opens up window that contains installed application for split tunneling
        /// </summary>
        public async void ModifyApp()
        {
            // Uses the same overlay-dialog-overlay sequence as ChangeLocation. The app list comes
            // back here only through a published OnSelectSpecificApplication message.
            WindowManager _windowManager = new WindowManager();
            SplitAppsListViewModel modifyApp =
                IoC.Get<SplitAppsListViewModel>();

            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ResizeMode = ResizeMode.NoResize;
            settings.ShowInTaskbar = false;
            settings.WindowStyle = WindowStyle.None;
            settings.Background = Brushes.Transparent;
            settings.AllowsTransparency = true;
            settings.setCanceledOnTouchOutside = true;
            await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = true });
            _windowManager.ShowDialog(modifyApp, null, settings);
            await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = false });
        }

        /// <summary>
        /// Refused while connected or connecting. IsLoading disables the controls for the duration
        /// of the awaited check, and only the NoUpdate result produces a message from this method.
        /// </summary>
        public async void CheckForUpdates()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(App.Properties.Resources.CheckForUpdateDisconnectVPN, App.Properties.Resources.Warning, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
            }
            else
            {
                IsLoading = true;
                await _updateViewModel.AutoUpdate(true);
                IsLoading = false;
                
                if (AtomModel.UpdateType == UpdateType.NoUpdate)
                {
                    MessageBoxExtended.Show(App.Properties.Resources.InstallNotAvailableMessage,
                        App.Properties.Resources.InstallNotAvailableHeading, MessageBoxButton.OK, App.Properties.Resources.PelvaTecAlert, true, App.Properties.Resources.OK, "", true,false,false,false,false, false,false);
                }
            }
        }
        #endregion

      #region Tabs region
        /// <summary>
        /// Inverse of IsLoading, so the controls are disabled while the settings or the update
        /// check are loading.
        /// </summary>
        public bool EnableControls
        {
            get { return !IsLoading; }
        }

        /// <summary>
        /// Notifies the two derived tab flags as well, since they have no setters of their own.
        /// </summary>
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
                NotifyOfPropertyChange(() => IsSplitSelected);
                NotifyOfPropertyChange(() => IsProtocolSelected);
            }
        }
        #endregion

        #region Setting tabs goto methods

        /// <summary>
        /// Casts between the enum and the tab index, so the order of the SettingsTab values must
        /// match the order of the tabs.
        /// </summary>
        public SettingsTab SelectedSettingsTab
        {
            get { return (SettingsTab)CustomSelectedItemIndex; }
            set { CustomSelectedItemIndex = (int)value; }
        }

        public string Version => Common.ProductFileVersion;

        #endregion
        /// <summary>
        /// Shows the chosen location text. Any exception from the setter is caught and dropped.
        /// </summary>
        public void Handle(OnSelectSpecificLocation message)
        {
            try
            {
                SelectedLocation = message.SelectedLocation;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// False when Applications is null or empty. The app-list handler raises its notification
        /// by name.
        /// </summary>
        public bool ShowApps => Applications?.Any() == true;
        /// <summary>
        /// Resolved from IoC on first read and cached in the field afterwards.
        /// </summary>
        public IBrowserLauncher BrowserLauncher => _BrowserLauncher = _BrowserLauncher ?? IoC.Get<IBrowserLauncher>();

        /// <summary>
        /// Replaces the whole collection. ShowApps is notified by string because no setter raises
        /// it.
        /// </summary>
        public void Handle(OnSelectSpecificApplication message)
        {
            try
            {
                Applications = message.Applications;
                this.NotifyOfPropertyChange("ShowApps");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Goes through the setter, so the value is saved and the bound checkbox updates.
        /// </summary>
        public void Handle(OnChangeShowMinimizeToTrayNotificationSetting message)
        {
            IsShowMinimizeToTrayNotification = message.Value;
        }

        /// <summary>
        /// Marking the event handled stops it from routing further from the protocol combo box.
        /// </summary>
        public void CmbBoxSelectProtocol_MouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Currently a single entry, English with culture code en-US.
        /// </summary>
        private List<LanguageModel> GetAppLanguages() => new List<LanguageModel>()
                    {
                        new LanguageModel(){Name=App.Properties.Resources.LanguageEnglish,CultureCode = "en-US",Image ="pack://application:,,,/assets/flags/ic_rounded_us.png"}                      
                    };

        /// <summary>
        /// Marks as selected the entry whose culture code equals the saved application language.
        /// </summary>
        private void BindAppLanguages()
        {
            var appLanguages = GetAppLanguages();

            appLanguages.ForEach((x) =>
            {
                x.IsSelected = x.CultureCode == App.Properties.Settings.Default.AppLanguage;
            });

            Languages = appLanguages;
        }

        /// <summary>
        /// A null value, or the already saved language, changes nothing, and in that case no dialog
        /// appears because of the short-circuit. After confirmation, the previous language name is
        /// captured before saving, then the change is reported to analytics and the app is asked to
        /// relaunch.
        /// </summary>
        private void SetAppLanguage(LanguageModel value)
        {
            if (value != null)
            {
                if (App.Properties.Settings.Default.AppLanguage != value.CultureCode
                    && MessageBoxExtended.Show(App.Properties.Resources.ChangeLanguageDialog, App.Properties.Resources.ChangeLanguage, MessageBoxButton.YesNo, App.Properties.Resources.PelvaTecAlert, false, App.Properties.Resources.Yes, "", true,false,false,false,false, false,false) == MessageBoxResult.OK)
                {
                    var previousLanguage = Languages?.FirstOrDefault(x => x.CultureCode == App.Properties.Settings.Default.AppLanguage)?.Name;
                    var changedLanguage = value.Name;
                    App.Properties.Settings.Default.AppLanguage = value.CultureCode;
                    App.Properties.Settings.Default.Save();
                    SendLanguageChangeEvent(previousLanguage, changedLanguage);
                    Common.AppLanguage = value.CultureCode;
                    RestartApplication();
                }
            }
        }
        /// <summary>
        /// Requests a relaunch without disconnecting, so the new language takes effect on the next
        /// start.
        /// </summary>
        private async void RestartApplication()
        {
            await _events.PublishOnUIThreadAsync(new OnAppExitRequest { ShouldRelaunch = true, ShouldDisconnect = false });
        }
        /// <summary>
        /// current_language carries the language being replaced, and selected_language carries the
        /// newly chosen one.
        /// </summary>
        private void SendLanguageChangeEvent(string previousLanguage, string changedLanguage)
        {
            var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
            properties.Add("current_language", previousLanguage);
            properties.Add("selected_language", changedLanguage);
            _mixpanelService.FireEvent(MixpanelEvents.app_change_language, AtomModel.HostingID, properties);
        }
    }
}
