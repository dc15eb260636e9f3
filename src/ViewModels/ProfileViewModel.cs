/*
 * Backs the profile page of the menu. It fills display strings for account, subscription, expiry
 * and add-ons from AtomModel.Profile, and drives switching between the VPN usernames tied to one
 * login. UpdateProfile runs when the view loads and when an add-on refresh arrives. SwitchUser
 * refreshes the account list, shows a switch dialog, then for a new selection runs
 * ProcessLoginReply and DoLogin and redraws the same fields. State is shared through static Common
 * and AtomModel members, and the static _lastInitiatedModel makes only the newest instance react
 * to aggregator messages.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.Core.Interfaces;
using PelvaTec.Descifrar;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PelvaTec.App.UserControls;
using System.Dynamic;
using PelvaTec.App.Helper;
using PelvaTec.App.Extension;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Subscribes itself to the event aggregator in its constructor and handles a switch-account
    /// request and an add-on refresh. Both handlers do nothing unless this instance is the one held
    /// in _lastInitiatedModel.
    /// </summary>
    public class ProfileViewModel : ConnectionStatus, IHandle<OnShowSwitchAccountRequest>, IHandle<RefreshAddonDetails> 
    {
        #region VM Fields

        /// <summary>
        /// Used both to receive the two handled messages and to publish loader, error, purchase,
        /// user-switched and logout messages.
        /// </summary>
        private IEventAggregator _events;
        private IDialerToServerService _dialerToServerService;
        private IAtomService _atomService;
        private ISentryService _sentryService;
        private IMixpanelService _mixpanelService;
        /// <summary>
        /// Substrings searched for in each add-on's Slug; a match clears the matching purchase
        /// flag. _dedicatedIPKey is also reused as the analytics detail for a dedicated IP
        /// purchase.
        /// </summary>
        private const string _dedicatedIPKey = "dedicated_ip";
        private const string _portForwardingKey = "port_forwarding";
        /// <summary>
        /// Keys accepted by PurchaseAddon and SendMixpanelEvent; each maps to an AddonType and to
        /// an analytics detail string.
        /// </summary>
        private const string dedicatedIPUrlKey = "addondedicatedip";
        private const string pfUrlKey = "addonportforwarding";
        private const string pureKeepUrlKey = "addonpurekeep";
        /// <summary>
        /// Set in the constructor and again in OnActivate. Several subscribed instances may exist,
        /// so the handlers compare against this to let only the most recently created or activated
        /// one act on a message.
        /// </summary>
        private static ProfileViewModel _lastInitiatedModel;

        #endregion VM Fields

        #region VM Properties

        private static ILogger _Logger;
        /// <summary>
        /// Resolved from the IoC container on first read and cached in the static field for every
        /// later read, across all instances.
        /// </summary>
        public static ILogger Logger
        {
            get
            {
                if (_Logger == null)
                    _Logger = IoC.Get<ILogger>();

                return _Logger;
            }
        }

        private string _logoutButtonText;
        public string LogoutButtonText
        {
            get { return _logoutButtonText; }
            set
            {
                _logoutButtonText = value;
                NotifyOfPropertyChange(() => LogoutButtonText);
            }
        }

        private string _remainingDaysTxt;
        public string RemainingDaysTxt
        {
            get { return _remainingDaysTxt; }
            set
            {
                _remainingDaysTxt = value;
                NotifyOfPropertyChange(() => RemainingDaysTxt);
            }
        }

        private string _user;
        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                NotifyOfPropertyChange(() => User);
            }
        }

        private string _userEmail;
        public string UserEmail
        {
            get { return _userEmail; }
            set
            {
                _userEmail = value;
                NotifyOfPropertyChange(() => UserEmail);
            }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        private string _subscriptionType;
        public string SubscriptionType
        {
            get { return _subscriptionType; }
            set
            {
                _subscriptionType = value;
                NotifyOfPropertyChange(() => SubscriptionType);
            }
        }

        private string _subscriptionStatus;
        public string SubscriptionStatus
        {
            get { return _subscriptionStatus; }
            set
            {
                _subscriptionStatus = value;
                NotifyOfPropertyChange(() => SubscriptionStatus);
            }
        }

        private string _expiry;
        public string Expiry
        {
            get { return _expiry; }
            set
            {
                _expiry = value;
                NotifyOfPropertyChange(() => Expiry);
            }
        }

        private string _billingCycle;
        public string BillingCycle
        {
            get { return _billingCycle; }
            set
            {
                _billingCycle = value;
                NotifyOfPropertyChange(() => BillingCycle);
            }
        }


        private bool _isShowAddons;
        public bool IsShowAddons
        {
            get { return _isShowAddons; }
            set
            {
                _isShowAddons = value;
                NotifyOfPropertyChange(() => IsShowAddons);
            }
        }

        private BindableCollection<ActiveAddon> _addons = new BindableCollection<ActiveAddon>();
        /// <summary>
        /// Replacing the whole collection also recomputes IsShowAddons. Items added to the existing
        /// collection do not update that flag.
        /// </summary>
        public BindableCollection<ActiveAddon> Addons {
            get { return _addons; }
            set
            {
                _addons = value;
                // A collection of two add-ons sets IsShowAddons to true; an empty one sets it to
                // false.
                if (value.Count() > 0)
                {
                    IsShowAddons = true;
                }
                else
                {
                    IsShowAddons = false;
                }
                NotifyOfPropertyChange(() => Addons);
            }
        }

        private bool _isSwitchUser;
        /// <summary>
        /// Set to true by UpdateProfile when more than one VPN username is known; no code in this
        /// class sets it back to false.
        /// </summary>
        public bool IsSwitchUser
        {
            get { return _isSwitchUser; }
            set {
                _isSwitchUser = value;
                NotifyOfPropertyChange(() => IsSwitchUser);
            }
        }

        private bool _isPasswordManager;
        /// <summary>
        /// Reset to false before each redraw, then copied from the profile's PasswordManager value
        /// only when Common.IsPwmSubscribed is false.
        /// </summary>
        public bool IsPasswordManager
        {
            get { return _isPasswordManager; }
            set
            {
                _isPasswordManager = value;
                NotifyOfPropertyChange(() => IsPasswordManager);
            }
        }

        private Visibility _gracePeriodVisibility;
        /// <summary>
        /// UpdateProfile starts with this collapsed, the renew message collapsed and the expiry
        /// date visible. An expired status shows the renew message. A grace period, applied
        /// afterwards, hides both and shows this instead.
        /// </summary>
        public Visibility GracePeriodVisibility
        {
            get { return _gracePeriodVisibility; }
            set
            {
                _gracePeriodVisibility = value;
                NotifyOfPropertyChange(() => GracePeriodVisibility);
            }
        }

        private Visibility _expiryMessageAndRenewButtonVisibility;
        public Visibility ExpiryMessageAndRenewButtonVisibility
        {
            get { return _expiryMessageAndRenewButtonVisibility; }
            set
            {
                _expiryMessageAndRenewButtonVisibility = value;
                NotifyOfPropertyChange(() => ExpiryMessageAndRenewButtonVisibility);
            }
        }

        private bool _isExpired;
        public bool IsExpired
        {
            get { return _isExpired; }
            set
            {
                _isExpired = value;
                NotifyOfPropertyChange(() => IsExpired);
            }
        }

        private Visibility _expiryDateVisibility;
        public Visibility ExpiryDateVisibility
        {
            get { return _expiryDateVisibility; }
            set
            {
                _expiryDateVisibility = value;
                NotifyOfPropertyChange(() => ExpiryDateVisibility);
            }
        }

        private bool _getDedicatedIPAddon;
        /// <summary>
        /// True means the view may offer to buy a dedicated IP. It starts true on each redraw and
        /// is cleared when an owned add-on's slug matches, or for missing, trial or expired
        /// profiles.
        /// </summary>
        public bool GetDedicatedIPAddon
        {
            get { return _getDedicatedIPAddon; }
            set
            {
                _getDedicatedIPAddon = value;
                NotifyOfPropertyChange(() => GetDedicatedIPAddon);
            }
        }
        private bool _getPortForwordingAddon;
        /// <summary>
        /// Same rule as GetDedicatedIPAddon, driven by the port forwarding slug key.
        /// </summary>
        public bool GetPortForwordingAddon
        {
            get { return _getPortForwordingAddon; }
            set
            {
                _getPortForwordingAddon = value;
                NotifyOfPropertyChange(() => GetPortForwordingAddon);
            }
        }
        #endregion VM Properties

        #region VM Constructors

        /// <summary>
        /// Subscribes to the aggregator at once, so messages can reach this instance straight after
        /// construction. Sets the menu entry's icon path, label and automation id, and claims
        /// _lastInitiatedModel.
        /// </summary>
        public ProfileViewModel(IEventAggregator events, IDialerToServerService dialerToServerService, IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService)
        {
            _events = events;
            _events.Subscribe(this);
            _dialerToServerService = dialerToServerService;
            _atomService = atomService;
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            DisplayName = "/assets/hamburger/ic_menu_user.png";
            DisplayItemName = "PROFILE";
            AutomationId = "ic_users_menu";
            UnreadNotificationCount = string.Empty;
            _lastInitiatedModel = this;
        }

        #endregion VM Constructors

        #region VM LifeCycle

        /// <summary>
        /// Marks the profile tab as active, reclaims _lastInitiatedModel so this instance handles
        /// later messages, and publishes an OnErrorMessage with IsError false.
        /// </summary>
        protected override async void OnActivate()
        {
            AtomModel.ActiveTab = TabScreen.HAMBURGERMENU_PROFILE_SCREEN;
            _lastInitiatedModel = this;
            await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

        }
        /// <summary>
        /// Sets the logout label, then draws the profile. Without a forced fetch, UpdateProfile
        /// uses the cached AtomModel.Profile unless it is null and the user has a subscription.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            LogoutButtonText = "LOGOUT";
            await UpdateProfile();
        }

        /// <summary>
        /// Tries up to three times to open the switch dialog. An exception on an attempt moves on
        /// to the next counter, and a dialog that opens and closes normally reaches the break.
        /// After three failed attempts the method returns quietly. ShowDialog blocks until the
        /// dialog closes, so SwitchUser can read the selection the dialog made.
        /// </summary>
        public void ShowSwitchAccountWindow()
        {
            for (int counter = 1; counter <= 3; counter++)
            {
                try
                {
                    WindowManager windowManager = new WindowManager();
                    dynamic settings = new ExpandoObject();
                    // These settings give a borderless, fixed-size window centred on its owner and
                    // hidden from the taskbar.
                    settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    settings.ResizeMode = ResizeMode.NoResize;
                    settings.ShowInTaskbar = false;
                    settings.WindowStyle = WindowStyle.None;
                    SwitchAccountViewModel switchVm = IoC.Get<SwitchAccountViewModel>();

                    windowManager.ShowDialog(switchVm, null, settings);
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }

        private Task GetLatestUserInfoFromFusionAuth()
        {
            // Runs on the thread pool. Any failure is logged to Sentry and swallowed, so the caller
            // goes on with the earlier account list.
            return Task.Run(async () => {
                try
                {
                    await GetToken();
                    // The null-coalescing keeps the previous reply when the service returns null,
                    // so an empty response does not wipe the stored login data.
                    Common.loginReply = await _dialerToServerService.GetUserProfile() ?? Common.loginReply;
                    AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
                    // Replaces the account list the switch dialog draws from with the freshly
                    // fetched VPN users.
                    Common.VpnUsernames = Common.loginReply.body.VPNUsers;
                }
                catch (Exception ex)
                {
                    _sentryService.LoggingException(ex);
                }
            });
        }

        /// <summary>
        /// Refused while connected or connecting. Otherwise it remembers the current selection,
        /// refreshes the account list behind a loader and shows the dialog. If the dialog left the
        /// same object selected, nothing else happens. If a new selection was made and a profile
        /// body exists, it runs ProcessLoginReply and then DoLogin. A failure in either restores
        /// the previous selection.
        /// </summary>
        public async void SwitchUser()
        {
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                MessageBoxExtended.Show(Resources.SwitchUserDisconnectVPN, Resources.Warning, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                return;
            }
            // Kept both to compare by reference after the dialog and to restore on failure. Its
            // username goes to LastSelectionOfAccount so ProcessLoginReply can remove that
            // account's saved login response.
            VpnUsername PrevousSelection = Common.SelectedVpnUsername;

            Common.LastSelectionOfAccount = PrevousSelection.username;
            ShowFetchingUserNamesLoader(true);
            await GetLatestUserInfoFromFusionAuth();
            ShowFetchingUserNamesLoader(false);
            ShowSwitchAccountWindow();

            // The comparison is by reference, so only the dialog assigning a different object to
            // SelectedVpnUsername counts as a switch.
            if (!ReferenceEquals(PrevousSelection, Common.SelectedVpnUsername))
            {
                if (AtomModel.Profile?.body != null)
                {
                    ShowLoader(true);
                    Common.DisableTrayItems();
                    // The new account's defaults are applied before ProcessLoginReply reads
                    // SelectedVpnUsername's status and username.
                    Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                    bool processSucceed = await ProcessLoginReply();
                    
                    // ProcessLoginReply has already hidden the loader and shown a message on every
                    // false path, so this only restores the selection and returns without
                    // redrawing.
                    if (!processSucceed)
                    {
                        Common.SelectedVpnUsername = PrevousSelection;
                        return;
                    }

                    // DoLogin reloads settings and credentials for the new account and refetches
                    // its profile when it has a subscription.
                    bool result = await DoLogin();
                    if (!result)
                    {
                        Common.SelectedVpnUsername = PrevousSelection;
                        // Clearing the body makes every field below fall back to "--" and empties
                        // the add-on list.
                        AtomModel.Profile.body = null;
                    }
                    else
                    {
                        User = AtomModel.Username;
                        // Published without awaiting, so the redraw below goes on immediately.
                        _events.PublishOnUIThreadAsync(new OnUserSwitchedRequest());
                    }

                    // This repeats UpdateProfile's formatting, except that BillingCycle and
                    // SubscriptionStatus here are shown whatever Common.LoginType is.
                    UserEmail = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Email) ? AtomModel.Profile?.body.Email : "--";
                    UserName = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Username) ? AtomModel.Profile?.body.Username : "--";
                    // The first character is upper-cased and the rest kept, so a ClientType of
                    // "premium" shows as "Premium"; null or empty shows "--".
                    SubscriptionType = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.ClientType) ? AtomModel.Profile.body.ClientType[0].ToString().ToUpper() + AtomModel.Profile?.body.ClientType.Substring(1) : "--";
                    BillingCycle = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.BillingCycle) ? AtomModel.Profile.body.BillingCycle[0].ToString().ToUpper() + AtomModel.Profile?.body.BillingCycle.Substring(1) : "--";
                    SubscriptionStatus = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Status) ? AtomModel.Profile.body.Status[0].ToString().ToUpper() + AtomModel.Profile?.body.Status.Substring(1) : "--";

                    if (AtomModel.Profile?.body != null && AtomModel.Profile?.body.ActiveAddons != null && AtomModel.Profile?.body.ActiveAddons.Count > 0)
                    {
                        // Automation ids are numbered from 1 in list order, so three add-ons get
                        // addon_1, addon_2 and addon_3.
                        int itemCount = 1;
                        foreach (ActiveAddon addon in AtomModel.Profile?.body.ActiveAddons)
                        {
                            addon.AddonText_AutomationId = "addon_" + itemCount;
                            itemCount += 1;
                        }
                        Addons = new BindableCollection<ActiveAddon>(AtomModel.Profile?.body.ActiveAddons);
                    }
                    else
                    {
                        Addons = new BindableCollection<ActiveAddon>();
                    }

                    // Both purchase flags start true and are cleared below when a matching add-on
                    // is owned. HideAddonButtonsForExpireAndGracePeriodUser may clear them again
                    // at the end.
                    GetDedicatedIPAddon = true;
                    GetPortForwordingAddon = true;
                    IsPasswordManager = false;
                    if (Addons != null && Addons.Count > 0)
                    {
                        foreach (ActiveAddon addon in Addons)
                        {
                            try
                            {
                                if (addon != null)
                                {
                                    DateTimeOffset dto;
                                    // The formatted text, or "--", overwrites Expiry on the
                                    // ActiveAddon objects shared with AtomModel.Profile. A later
                                    // pass over the same objects therefore parses this display
                                    // text rather than the server value.
                                    bool isParsed = DateTimeOffset.TryParse(addon.Expiry, out dto);
                                    if (isParsed)
                                        addon.Expiry = dto.ToString("dd MMMM, yyyy");
                                    else
                                        addon.Expiry = "--";

                                    if (isParsed)
                                        addon.AddonText = (addon.Title + " (" + Resources.AddOnExpiresOn + " " + dto.ToString("dd MMMM, yyyy") + ")");
                                    else
                                        addon.AddonText = addon.Title ?? "";

                                    // The extra flag check only skips a repeat assignment once the
                                    // flag is already false. If Slug is null, Contains throws and
                                    // the catch overwrites Expiry with "--" even when the date had
                                    // parsed.
                                    if (addon.Slug.Contains(_dedicatedIPKey) && GetDedicatedIPAddon)
                                    {
                                        GetDedicatedIPAddon = false;
                                    }

                                    if (addon.Slug.Contains(_portForwardingKey) && GetPortForwordingAddon)
                                    {
                                        GetPortForwordingAddon = false;
                                    }

                                }
                            }
                            catch (Exception)
                            {
                                addon.Expiry = "--";
                            }
                           
                        }
                    }

                    try
                    {
                        DateTimeOffset dto;
                        // The raw server value is stored first and then replaced by the formatted
                        // date, or by "--" when parsing fails.
                        Expiry = AtomModel.Profile?.body.ExpiryDate;
                        if (DateTimeOffset.TryParse(Expiry, out dto))
                            Expiry = dto.ToString("dd MMMM, yyyy");
                        else
                            Expiry = "--";
                    }
                    catch (Exception)
                    {
                        Expiry = "--";
                    }
                    // The loader and tray are restored only on this path; the early return above
                    // leaves them as they were.
                    ShowLoader(false);
                    Common.EnableTrayItems();

                    // The password manager offer is shown only to users not already subscribed to
                    // it.
                    if (AtomModel.Profile?.body!= null && !Common.IsPwmSubscribed)
                    {
                        IsPasswordManager = AtomModel.Profile.body.PasswordManager;
                    }
                    // Called last so that a missing, trial or expired profile overrides the
                    // add-on-based flags set above.
                    HideAddonButtonsForExpireAndGracePeriodUser();
                }
            }
        }
        /// <summary>
        /// Works in two phases. First it classifies SelectedVpnUsername.status, sets the shared
        /// status flags and shows the matching message; expired, disabled and inactive accounts
        /// still go on. Then, unless the login method is Secret, it requests the new username's
        /// authentication key and decrypts it into AtomModel.Password. It drops the previous
        /// account's saved response and saves settings. It returns false when no key comes back or
        /// anything throws, otherwise true.
        /// </summary>
        public async Task<bool> ProcessLoginReply()
        {
            try
            {
                // The status is compared with the enum name as text using ordinal equality, so the
                // server must send exactly "EXPIRED" for this branch.
                if (Common.SelectedVpnUsername?.status == UserStatusCode.EXPIRED.ToString())
                {
                    Common.IsExpiredUser = false;

                    // The message is chosen in order: the server's expiry_reason, then a text for
                    // the payment gateway that matches Resources.GigaNews, then the generic
                    // expired text.
                    if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.expiry_reason))
                    {
                        Common.AccountExpiredMessage = Common.SelectedVpnUsername?.expiry_reason;
                        Logger.Info($"Profile - expiry_reason - AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }
                    else if (AtomModel.Profile?.body?.PaymentGateway.Name == Resources.GigaNews)
                    {
                        Common.AccountExpiredMessage = Resources.GigaAccountExpiredMessage;
                        Common.IsGigaNews = true;
                        Logger.Info($"ProcessLoginReply - giganews -  AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }
                    else
                    {
                        Common.AccountExpiredMessage = Resources.AccountExpiredMessage;
                        Common.IsGigaNews = false;
                        Logger.Info($"ProcessLoginReply - expired -  AccountExpiredMessage:{Common.AccountExpiredMessage}");
                    }
                    
                    // The loader is hidden before the modal box so it does not sit over the
                    // message.
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.AccountExpired);
                }
                else if (Common.SelectedVpnUsername?.status == UserStatusCode.DISABLED.ToString())
                {
                    Common.IsDisabledUser = true;
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.AccountDisabled);
                }
                else if (Common.SelectedVpnUsername?.status == UserStatusCode.INACTIVE.ToString())
                {
                    Common.IsInActiveUser = true;
                    ShowLoader(false);
                    ShowMessageBox(MessageBoxFor.AccountInActive);
                }
                else
                {
                    Common.IsExpiredUser = false;
                    Common.IsDisabledUser = false;
                    Common.IsInActiveUser = false;
                    Common.IsGigaNews = false;
                }
                // Shown again after any status message, because the key request follows.
                ShowLoader(true);
                // Secret-method logins skip the key request and fall through to return true.
                if (Common.loginReply.body.Method != LoginMethod.Secret.ToString())
                {
                    // The username is lower-cased before the request and sent together with the
                    // device UUID.
                    LoginReply reply = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username.ToLower(), AtomModel.UUID);
                    if (reply.body != null && !string.IsNullOrEmpty(reply.body.password))
                    {
                        AtomModel.Password = Manager.Decrypt(reply.body.password, true);

                        #region For Existing users add secret key
                        try
                        {
                            // The encrypted key is also stored as Secret on the shared login
                            // reply. A failure there is ignored so the switch can go on.
                            Common.loginReply.body.Secret = reply.body.password;
                        }
                        catch (Exception)
                        {
                        }
                        #endregion
                        // Removes the saved response of the account selected before the switch,
                        // then saves settings.
                        await Common.RemoveLoginResponse(Common.LastSelectionOfAccount);
                        await Common.SaveSettings(false);
                    }
                    else if (reply.body != null && !reply.body.is_migrated)//migration in progress
                    {
                        ShowLoader(false);
                        ShowMessageBox(MessageBoxFor.AccountNotMigrated,reply.header.response_code);
                        if (Common.loginReply.body.Method == LoginMethod.Email.ToString())
                        {
                            AtomModel.Username = Common.UserEmail;
                        }
                        return false;
                    }
                    else
                    {
                        // No key and no migration flag to explain why, so this is reported as a
                        // failed login.
                        ShowLoader(false);
                        ShowMessageBox(MessageBoxFor.LoginAttemptFailed);
                        if (Common.loginReply.body.Method == LoginMethod.Email.ToString())
                        {
                            AtomModel.Username = Common.UserEmail;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                ShowLoader(false);
                ShowMessageBox(MessageBoxFor.LoginAttemptFailed);
                if (Common.loginReply.body.Method == LoginMethod.Email.ToString())
                {
                    AtomModel.Username = Common.UserEmail;
                }
                return false;
            }

            return true;
        }

        private async Task<bool> DoLogin()
        {
            var result = true;
            try
            {
                Common.LoadUserSettings();
                if (Common.UserSettings != null)
                {
                    if (!Common.UserSettings.IsRandomBitGenerated)
                    {
                        // Random.Next(0, 2) excludes its upper bound, so the bit is 0 or 1.
                        // IsRandomBitGenerated makes later calls reuse the stored value instead of
                        // drawing again.
                        var random = new Random();
                        Common.UserSettings.RandomBit = random.Next(0, 2);
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                        Common.UserSettings.IsRandomBitGenerated = true;
                    }
                    else
                    {
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                    }
                }

                AtomModel.IsLoggedIn = true;
                // An empty saved string yields an empty list instead of a deserialization attempt.
                AtomModel.Countries = string.IsNullOrEmpty(Settings.Default.AllCountries)
                               ? new List<CountryModel>()
                               : Newtonsoft.Json.JsonConvert.DeserializeObject<List<CountryModel>>(
                                   Settings.Default.AllCountries);

                _atomService.SetCredentials();
                await Common.ReadRecentJson();
                await Common.ReadFavoriteJson();

                Settings.Default.IsLoggedInWithFusionAuth = true;
                Settings.Default.Save();

                // Cleared before the refetch so a skipped or failed fetch leaves no dedicated IP
                // from the previous account.
                AtomModel.dedicatedIP = null;

                if (Common.HasSubscription)
                {
                    try
                    {
                        AtomModel.Profile =
                       await _dialerToServerService.GetUserProfile();

                        // Runs only if the profile request succeeded; if that request throws,
                        // dedicated IP stays null.
                        AtomModel.dedicatedIP = await _dialerToServerService.GetDedicatedIpInfo();
                    }
                    catch (Exception)
                    {
                        await _events.PublishOnUIThreadAsync(Common.ErrorMessageForAPIFailure());
                        result = false;
                    }

                }

                // These run even after a failed profile fetch, because that failure is caught
                // inside and only sets result.
                Common.ReloadLocations = true;
                Common.LoadFastestServer = true;
                Common.AddRecentMenuItem(true);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
                result = false;
            }
            return result;
        }

        private void ShowMessageBox(MessageBoxFor Type, int code =-1)
        {
            Dictionary<string, object> mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
            switch (Type)
            {
                case MessageBoxFor.AccountExpired:
                    // The box's result is read after the analytics event fires.
                    var result = ShowAccountExpiredMessage(Common.AccountExpiredMessage);
                    mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
                    mixpropsdic.Add("via", "login");
                    // Billing cycle and payment gateway are attached only when SelectedVpnUsername
                    // exists and the value is non-empty.
                    if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                    {
                        mixpropsdic.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                    }
                    if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                    {
                        mixpropsdic.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                    }

                    _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, mixpropsdic);

                    // The secondary button starts another SwitchUser. It is async void and not
                    // awaited, so this returns before that switch finishes, even when reached from
                    // inside an ongoing SwitchUser.
                    if (result == MessageBoxResponse.Secondary)
                    {
                        SwitchUser();
                    }
                    break;
                case MessageBoxFor.MutiVPNUsername:
                    MessageBoxExtended.Show(Resources.ThereAreMultipeleUsernamesAssociated, Resources.MessageBoxAlertCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                    mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
                    mixpropsdic.Add("login_via", AtomModel.Username);
                    mixpropsdic.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_multiple_credentials_found, AtomModel.HostingID, mixpropsdic);
                    break;
                case MessageBoxFor.AccountDisabled:
                    // The OK button here is labelled with the chat text. Only OK opens the support
                    // page and fires the route event.
                    if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow, true) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.helpdesk.example/support/", true);
                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                    }

                    break;
                case MessageBoxFor.AccountInActive:
                    if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK) == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(string.Empty, "https://www.helpdesk.example/support/", true);
                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                    }

                    break;
                case MessageBoxFor.AccountNotMigrated:
                    // The code is joined straight onto the message text with no separator.
                    if (MessageBoxExtended.Show(Resources.AccountNotAvailableMessage + code, Resources.MessageBoxSorryCaption, System.Windows.MessageBoxButton.OKCancel, Resources.PelvaTecAlert, false, Resources.ContactSupport, Resources.Cancel
                        , true) == MessageBoxResult.OK)
                    {
                       BrowserHelper.OpenBrowser(string.Empty, "https://www.helpdesk.example/support/", true);
                       _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                    }
                    // The failure event fires whichever button was pressed.
                    mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
                    mixpropsdic.Add("login_via", AtomModel.Username);
                    mixpropsdic.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_fetch_account_info, AtomModel.HostingID, mixpropsdic);
                    break;
                case MessageBoxFor.LoginAttemptFailed:
                    MessageBoxExtended.Show(Resources.SomethingwentwrongSwitchUser, Resources.MessageBoxSorryCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                    mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
                    mixpropsdic.Add("login_via", AtomModel.Username);
                    mixpropsdic.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_fetch_account_info, AtomModel.HostingID, mixpropsdic);
                    break;
                default:
                    break;
            }

        }

        private void ShowLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowSwitchAccountLoader() { ShowSwitchAccountLoader = show });
            });
        }
        private void ShowFetchingUserNamesLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _events.PublishOnUIThreadAsync(new OnShowFetchingUserNamesLoader() { ShowFetchingUserNamesLoader = show });
            });
        }

        public void RouteToPaymentInfo()
        {

            if (Common.IsGigaNews)
            {
                BrowserHelper.OpenBrowser(string.Empty, "https://giganews.com/", true);
            }
            else
            {
                BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://members.vendor.example/applinks/update-payment-info?_username__uuid__token_"), true);
            }
            Dictionary<string, object> mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpropsdic.Add("via", "profile");
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
            {
                mixpropsdic.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
            }
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
            {
                mixpropsdic.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
            }
            _mixpanelService.FireEvent("app_route_member_area", AtomModel.HostingID, mixpropsdic);
        }

        public void RouteToMemberArea()
        {

            if (Common.IsGigaNews)
            {
                BrowserHelper.OpenBrowser(string.Empty, "https://giganews.com/", true);
            }
            else
            {
                BrowserHelper.OpenBrowser(string.Empty, Common.GenerateLink("https://members.vendor.example/applinks/home?_username__uuid__token_"), true);
            }

            Dictionary<string, object> mixpropsdic = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpropsdic.Add("via", "profile");
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
            {
                mixpropsdic.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
            }
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
            {
                mixpropsdic.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
            }
            _mixpanelService.FireEvent(MixpanelEvents.app_expiry_renew_clicked, AtomModel.HostingID, mixpropsdic);
            _mixpanelService.FireEvent("app_route_member_area", AtomModel.HostingID, mixpropsdic);
        }

        public async void PurchaseAddon(string key)
        {
            AddonType addonName = AddonType.dedicated_ip;
            switch (key)
            {
                case ProfileViewModel.dedicatedIPUrlKey:
                    addonName = AddonType.dedicated_ip;
                    break;
                case ProfileViewModel.pfUrlKey:
                    addonName = AddonType.port_forwarding;
                    break;
                case ProfileViewModel.pureKeepUrlKey:
                    addonName = AddonType.purekeep;
                    break;
                default:
                    break;
            }
            await _events.PublishOnUIThreadAsync(new OnPurchaseAddon()
            {
                AddonType = addonName
            });
            SendMixpanelEvent(key);
        }

        #endregion VM LifeCycle

        #region Event Handlers

        /// <summary>
        /// Only the newest instance acts. It refetches the profile from the API behind the loader.
        /// For a dedicated IP add-on it also refetches the IP info and publishes
        /// OnUpdateDedicatedIP before hiding the loader.
        /// </summary>
        public async void Handle(RefreshAddonDetails message)
        {
            if (ReferenceEquals(this, _lastInitiatedModel))
            {
                ShowFetchingUserNamesLoader(true);
                await UpdateProfile(true);
                if (message.AddonType == AddonType.dedicated_ip)
                {
                    await GetDedicatedIPFromAPI();
                    await _events.PublishOnUIThreadAsync(new OnUpdateDedicatedIP());
                }
                ShowFetchingUserNamesLoader(false);
            }
        }

        /// <summary>
        /// Only the newest instance acts; the switch runs fire-and-forget because SwitchUser is
        /// async void.
        /// </summary>
        public void Handle(OnShowSwitchAccountRequest message)
        {
            if (ReferenceEquals(this, _lastInitiatedModel))
            {
                SwitchUser();
            }
        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Resets the visibility defaults, optionally refetches the profile, then derives every
        /// display field and flag from AtomModel.Profile. A failed fetch publishes an API error and
        /// goes on with whatever profile is cached.
        /// </summary>
        async Task UpdateProfile(bool fetchFromAPI = false)
        {
            GracePeriodVisibility = Visibility.Collapsed;
            ExpiryMessageAndRenewButtonVisibility = Visibility.Collapsed;
            ExpiryDateVisibility = Visibility.Visible;
            IsExpired = false;

            // && binds tighter than ||. With fetchFromAPI false, a fetch happens only when the
            // profile is null and a subscription exists; with it true, the fetch always happens.
            if (AtomModel.Profile == null && Common.HasSubscription || fetchFromAPI)
            {
                try
                {
                    AtomModel.Profile =
                   await _dialerToServerService.GetUserProfile();
                }
                catch(Exception)
                {
                   await _events.PublishOnUIThreadAsync(Common.ErrorMessageForAPIFailure());
                }
            }
            User = AtomModel.Username;

            // A null, empty or whitespace username shows "--".
            if (string.IsNullOrWhiteSpace(User))
                User = "--";

             UserEmail = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Email) ? AtomModel.Profile?.body.Email : "--";
             UserName = AtomModel.Profile?.body != null && !string.IsNullOrEmpty(AtomModel.Profile?.body.Username) ? AtomModel.Profile?.body.Username : "--";
             SubscriptionType = !string.IsNullOrEmpty(AtomModel.Profile?.body?.ClientType) ? AtomModel.Profile.body.ClientType[0].ToString().ToUpper() + AtomModel.Profile?.body.ClientType.Substring(1) : "--";
             // Billing cycle and status are shown only for FusionAuth logins; other login types
             // get "--" even when the data exists.
             BillingCycle = !string.IsNullOrEmpty(AtomModel.Profile?.body?.BillingCycle) && Common.LoginType == LoginType.FusionAuth ? AtomModel.Profile.body.BillingCycle[0].ToString().ToUpper() + AtomModel.Profile?.body.BillingCycle.Substring(1) : "--";
             SubscriptionStatus = !string.IsNullOrEmpty(AtomModel.Profile?.body?.Status) && Common.LoginType == LoginType.FusionAuth ? AtomModel.Profile.body.Status[0].ToString().ToUpper() + AtomModel.Profile?.body.Status.Substring(1) : "--";
            // An expired status shows the renew message and sets IsExpired.
            if (Common.IsStatus(AtomModel.Profile?.body?.Status, UserStatusCode.EXPIRED))
            {
                Common.IsExpiredUser = false;
                ExpiryMessageAndRenewButtonVisibility = Visibility.Visible;
                IsExpired = true;
            }
            else
            {
                Common.IsExpiredUser = false;
            }

            // Ordinal match against the enum name, so a DISABLED or INACTIVE status sets the
            // matching shared flag and anything else clears it.
            if (AtomModel.Profile?.body?.Status == UserStatusCode.DISABLED.ToString())
            {
                Common.IsDisabledUser = true;
            }
            else
            {
                Common.IsDisabledUser = false;
            }
            if (AtomModel.Profile?.body?.Status == UserStatusCode.INACTIVE.ToString())
            {
                Common.IsInActiveUser = true;
            }
            else
            {
                Common.IsInActiveUser = false;
            }
            // Applied after the expiry check, so a grace period hides the renew message and expiry
            // date even for an expired status.
            if (AtomModel.Profile?.body != null && AtomModel.Profile.body.GracePeriod)
            {
                try
                {
                    ExpiryDateVisibility = Visibility.Collapsed;
                    ExpiryMessageAndRenewButtonVisibility = Visibility.Collapsed;
                    GracePeriodVisibility = Visibility.Visible;
                    // Two-digit format: 5 remaining days gives "05", and 12 gives "12". Any
                    // exception in this block is swallowed.
                    RemainingDaysTxt = AtomModel.Profile?.body.DaysRemaining.ToString("00") + " " + Resources.RemainingDaysText;
                }
                catch{}
            }
            
            int itemCount = 1;
            // Unlike SwitchUser, a null ActiveAddons list keeps the previous Addons collection
            // instead of replacing it with an empty one.
            if (AtomModel.Profile?.body?.ActiveAddons != null)
            {
                foreach (ActiveAddon addon in AtomModel.Profile?.body.ActiveAddons)
                {
                    addon.AddonText_AutomationId = "addon_" + itemCount;
                    itemCount += 1;
                }
                Addons = new BindableCollection<ActiveAddon>(AtomModel.Profile?.body.ActiveAddons);
            }
            GetDedicatedIPAddon = true;
            GetPortForwordingAddon = true;
            IsPasswordManager = false;
            if (Addons != null && Addons.Count > 0)
            {
                foreach (ActiveAddon addon in Addons)
                {
                    try
                    {
                        if (addon != null)
                        {
                            DateTimeOffset dto;
                            // This rewrites Expiry on the shared add-on objects as in SwitchUser.
                            // Because the profile is refetched only sometimes, a redraw may parse
                            // text that an earlier pass already formatted.
                            bool isParsed = DateTimeOffset.TryParse(addon.Expiry, out dto);
                            if (isParsed)
                                addon.Expiry = dto.ToString("dd MMMM, yyyy");
                            else
                                addon.Expiry = "--";

                            if (isParsed)
                                addon.AddonText = (addon.Title + " (" + Resources.AddOnExpiresOn + " " + dto.ToString("dd MMMM, yyyy") + ")");
                            else
                                addon.AddonText = addon.Title ?? "";


                            // A null Slug throws here and the catch sets Expiry to "--".
                            if (addon.Slug.Contains(_dedicatedIPKey) && GetDedicatedIPAddon)
                            {
                                GetDedicatedIPAddon = false;
                            }

                            if (addon.Slug.Contains(_portForwardingKey) && GetPortForwordingAddon)
                            {
                                GetPortForwordingAddon = false;
                            }

                        }
                    }
                    catch (Exception)
                    {
                        addon.Expiry = "--";
                    }

                }
            }

            try
            {
                // The expiry date is shown only for FusionAuth logins with a non-null date;
                // otherwise it shows "--".
                if (AtomModel.Profile?.body?.ExpiryDate != null && Common.LoginType == LoginType.FusionAuth)
                {
                    DateTimeOffset dto;
                    Expiry = AtomModel.Profile?.body?.ExpiryDate;
                    if (DateTimeOffset.TryParse(Expiry, out dto))
                        Expiry = dto.ToString("dd MMMM, yyyy");
                    else
                        Expiry = "--";
                }
                else
                {
                    Expiry = "--";
                }
            }
            catch (Exception)
            {
                Expiry = "--";
            }

            // With a null list, the lifted comparison on a null count is false, so IsSwitchUser
            // stays unchanged.
            if (Common.VpnUsernames?.Count() > 1)
            {
                IsSwitchUser = true;
            }
            if (AtomModel.Profile != null)
            {
                if (AtomModel.Profile?.body != null && !Common.IsPwmSubscribed)
                {
                    IsPasswordManager = AtomModel.Profile.body.PasswordManager;
                }
            }

            // Runs last so trial, expired or missing profiles override the add-on-based flags.
            HideAddonButtonsForExpireAndGracePeriodUser();
        }

        /// <summary>
        /// Awaits AuthTokenHelper and returns the Token of the result.
        /// </summary>
        private async Task<string> GetToken()
        {
            var authToken = await AuthTokenHelper.GetAuthToken();
            return authToken.Token;
        }

        private void SendMixpanelEvent(string key)
        {
            if (key.Equals(ProfileViewModel.dedicatedIPUrlKey))
            {
                _mixpanelService.SendAddonsDetail(SelectedInterfaceScreen.HamburgerMenu, _dedicatedIPKey);
            }
            else if (key.Equals(ProfileViewModel.pfUrlKey))
            {
                _mixpanelService.SendAddonsDetail(SelectedInterfaceScreen.HamburgerMenu, "portforwarding");   
            }
            else if (key.Equals(ProfileViewModel.pureKeepUrlKey))
            {
                _mixpanelService.SendAddonsDetail(SelectedInterfaceScreen.HamburgerMenu, "purekeep");
            }
        }

        /// <summary>
        /// Refetches the dedicated IP info; on failure the exception is swallowed and the previous
        /// value is kept.
        /// </summary>
        private async Task GetDedicatedIPFromAPI()
        {
            try
            {
                AtomModel.dedicatedIP = await _dialerToServerService.GetDedicatedIpInfo();
            }
            catch{}   
        }

        private void HideAddonButtonsForExpireAndGracePeriodUser()
        {
            if (AtomModel.Profile == null || AtomModel.Profile.body == null || 
                AtomModel.Profile.body.ClientType.IsStringNullorEmptyorWhitespace() ||
                AtomModel.Profile.body.ClientType.Contains("trial") || 
                AtomModel.Profile.body.Status.IsStringNullorEmptyorWhitespace() || 
                AtomModel.Profile.body.Status.Contains("expired"))
            {
                GetDedicatedIPAddon = false;
                GetPortForwordingAddon = false;
            }
        }

        public void Logout()
        {
            if (Common.LoginType == LoginType.SecretKey && AtomModel.IsConnected)
            {
                MessageBoxExtended.Show("You are currently connected to VPN. Please disconnect first to login", "Warning", System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK);
                return;
            }
            _events?.PublishOnUIThread(new OnLogoutAttemptMessage() { IsLogoutUser = true });
           
        }
        #endregion Private Methods
    }
}
