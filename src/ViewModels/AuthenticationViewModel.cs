/*
 * Runs the sign-in screen and turns a grant code, a cached token or a guest account into a
 * logged-in session held in the shared AtomModel and Common state. On view load it tries to resume
 * from the token cache and stored login detail, and otherwise creates a guest account. Web login
 * (FusionAuthLogin), guest login (FreemiumAccountLogin) and grant codes from
 * App.OnNewAuthCodeRecieved or an OnLoginWithGrantCodeRequest message each lead to GenerateToken,
 * then ProcessLoginRequest, then ProcessLoginReply, then DoLogin. _shouldLoginRequestProcessed
 * gates incoming grant codes: FusionAuthLogin and ClearTokenFromCache set it, and the grant-code
 * handler clears it. A 30-second DispatcherTimer shows the alternate via buttons during a web
 * login and ends loading after a second tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Newtonsoft.Json;
using PelvaTec.App.Extension;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Core;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Core.Interfaces;
using PelvaTec.Core.Models;
using PelvaTec.Descifrar;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Service.Helper.EventHandlers;
using Settings = PelvaTec.App.Properties.Settings;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Inherits ConnectionStatus, whose static ClearStatus and DoAchieved are used below. The
    /// constructor subscribes this instance to the event aggregator so Handle receives
    /// OnLoginWithGrantCodeRequest messages.
    /// </summary>
    public class AuthenticationViewModel : ConnectionStatus,
        IHandle<OnLoginWithGrantCodeRequest>
    {
        #region Variables & Properties/Accessors

        /// <summary>
        /// Server API client. It is used for token login, guest account creation, profile,
        /// dedicated IP, freemium countries and the per-username key lookup.
        /// </summary>
        private IDialerToServerService _dialerToServerService;
        /// <summary>
        /// VPN SDK wrapper. It is initialized on view load only when AtomModel.ISSDKInitialized is
        /// false, supplies countries, cities and channels, applies freemium marks and receives
        /// credentials through SetCredentials.
        /// </summary>
        private IAtomService _atomService;
        /// <summary>
        /// Error reporter; each caught login failure that is not swallowed is passed to
        /// LoggingException.
        /// </summary>
        private ISentryService _sentryService;
        /// <summary>
        /// Analytics sink; login steps, failures and dialog outcomes each fire an event through it
        /// or through MixpanelExtenions.
        /// </summary>
        private IMixpanelService _mixpanelService;
        private IEventAggregator _events;
        private IMigrationService _migrationService;
        /// <summary>
        /// Used only on view load, to run AutoUpdate(false) when the screen was not reached from a
        /// logout.
        /// </summary>
        private UpdateViewModel _updateViewModel;
        /// <summary>
        /// Initialized on view load only when Common.HasSubscription is true.
        /// </summary>
        private BackgroundWorker _backgroundWorker;

        private IWindowManager WindowManager { get; set; }

        private IFactory _authFactory;
        private static ILogger _Logger;
        /// <summary>
        /// Resolved from IoC on first access and then kept in the static field, so every instance
        /// shares one logger.
        /// </summary>
        public static ILogger Logger => _Logger ?? (_Logger = IoC.Get<ILogger>());

        #region Login

        /// <summary>
        /// Prefilled only when RememberMe was saved as true; otherwise the field starts empty.
        /// </summary>
        private string _username = Properties.Settings.Default.RememberMe
            ? Properties.Settings.Default.Username
            : string.Empty;
        private bool _rememberMe = Properties.Settings.Default.RememberMe;
        /// <summary>
        /// The setter also raises CanLogin, because the login button depends on both fields.
        /// </summary>
        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => Username);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        // Use dispatcher timer DT here.
        // Starts after command calling of via 
        // Stops after loading completes.
        // The condition to show both buttons depends upon loading state along with
        // added conditions based on this dispatcher timer property

        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Number of timer ticks since the last reset. With 0, the next tick shows the via buttons;
        /// with 1, the next tick ends loading. Every login start and every accepted grant code
        /// resets it to 0.
        /// </summary>
        private int ViaTimerCount = 0;

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanLogin);
            }
        }

        /// <summary>
        /// True only when both fields are filled. IsLoading re-raises it, so the view can
        /// re-evaluate focus when loading changes.
        /// </summary>
        public bool FocusOnLoginButton
        {
            get
            {
                if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
                {
                    return true;
                }
                return false;
            }
        }

        private bool _isLoading;
        /// <summary>
        /// IsLoginViaButton, CanLogin, EnableControls and FocusOnLoginButton all read IsLoading or
        /// change with it, so each assignment re-raises them. Setting the same value again still
        /// raises all the notifications.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
                NotifyOfPropertyChange(() => IsLoginViaButton);
                NotifyOfPropertyChange(() => CanLogin);
                NotifyOfPropertyChange(() => EnableControls);
                NotifyOfPropertyChange(() => FocusOnLoginButton);

            }
        }

        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        private bool _isError;

        public bool IsError
        {
            get => _isError;
            set
            {
                _isError = value;
                NotifyOfPropertyChange(() => IsError);
            }
        }

        /// <summary>
        /// Example: Username "a" with an empty Password gives false; with both filled, it gives
        /// false while IsLoading is true and true otherwise.
        /// </summary>
        public bool CanLogin => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !IsLoading;
        public ISettingsProvider Settings { get; }
        public bool EnableControls => !IsLoading;
        /// <summary>
        /// Gate for incoming grant codes. It starts false, so a code that arrives before
        /// FusionAuthLogin or ClearTokenFromCache has set it is dropped.
        /// </summary>
        private bool _shouldLoginRequestProcessed;

        /// <summary>
        /// Last code passed to GenerateToken. It is sent with the failure analytics so a failed
        /// exchange can be matched to its code.
        /// </summary>
        private string _grantCode;
        /// <summary>
        /// Which path started the current login (login_form, skip_login, code, already_logged_in,
        /// swap_token). It is reported with failures.
        /// </summary>
        private FetchUserDetailsSource _fetchUserDetailsSource = FetchUserDetailsSource.not_applicable;
        /// <summary>
        /// The step in progress for failure reports: access_token during the code exchange,
        /// user_info during the profile fetch, null after a successful exchange.
        /// </summary>
        private FetchUserDetailsAction? _fetchUserDetailsAction = null;
        private bool _isLoginViaButton;
        /// <summary>
        /// Set to fa_already_logged_in by GetAuthenticationAfterMigration and reported with
        /// failures.
        /// </summary>
        private MigrationMethod _migrationMethod = MigrationMethod.not_applicable;

        #endregion

        #region FusionAuth & OAuth2

        public string AutherizationCode { get; set; }

        /// <summary>
        /// The request is published for the shell to act on. Because the method is async void,
        /// callers continue without waiting for it.
        /// </summary>
        public async void LaunchLoginScreen()
        {
            await this._events.PublishOnUIThreadAsync(new OnViewActivateLoginScreenOnCancelRequest());
        }

        /// <summary>
        /// Each grant code is handled at most once per arming. The flag is cleared before any work,
        /// so a second code that arrives during the token exchange is ignored until FusionAuthLogin
        /// or ClearTokenFromCache sets it again. The account is loaded once the token exchange has
        /// ended, and a failure of either is reported.
        /// </summary>
        private async void App_OnNewAuthCodeRecieved(string authGrantcode)
        {
            try
            {
                if (!_shouldLoginRequestProcessed)
                    return;

                _shouldLoginRequestProcessed = false;
                // Hides the via buttons and restarts the tick count, so any later timer tick
                // begins from the first stage.
                IsLoginViaButton = false;
                ViaTimerCount = 0;

                // When another screen is active, the shell is asked to bring this one back. The
                // call is not awaited, so the token exchange starts at once.
                if (!this.IsActive)
                    LaunchLoginScreen();

                // GenerateToken handles its own failures and does not rethrow, so
                // ProcessLoginRequest runs next either way.
                await GenerateToken(authGrantcode);

                await ProcessLoginRequest();
            }
            catch (Exception exception)
            {
                // Reached by exceptions from ProcessLoginRequest. They are only logged and loading
                // stops; the gate stays cleared unless ClearTokenFromCache ran on the way.
                _sentryService.LoggingException(exception);
                IsLoading = false;
            }
        }

        /// <summary>
        /// Resets both readiness flags and starts resolving the OAuth2 and callback URLs in the
        /// background. ContinueWith runs whether each task succeeds or fails, so both flags end up
        /// true either way, and the two login methods spin until they are.
        /// </summary>
        protected override void OnActivate()
        {
            try
            {
                HasOAuth2UrlBeenSet = false;
                HasLoginCallbackUrlBeenSet = false;
                AtomModel.ActiveTab = TabScreen.Connect;
                // Client ID and secret are copied into AtomModel on each activation, before the
                // URL lookups start.
                AtomModel.AuthorizeClientId = Common.AuthorizeClientId;
                AtomModel.AuthorizeClientSecret = Common.AuthorizeClientSecret;
                AuthTokenHelper.SetAccessibleOAuth2URL(IoC.Get<IOAuth2BaseURLProvider>()).ContinueWith(x => HasOAuth2UrlBeenSet = true);
                AuthTokenHelper.SetAccessibleCallbackURL(IoC.Get<IOAuth2BaseURLProvider>()).ContinueWith(x => HasLoginCallbackUrlBeenSet = true);
            }
            catch (Exception) { }
        }

        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);
                // The spinner shows through a fixed 2-second pause before OnLoginAttemptMessage is
                // published with IsCenter set.
                IsLoading = true;
                await Task.Delay(2000);
                await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { IsCenter = true });

                // ApplicationSettingsBase.Upgrade runs once. The flag is then cleared and the
                // settings saved, so later loads skip it.
                if (App.UpgradeSettings)
                {
                    Properties.Settings.Default.Upgrade();
                    App.UpgradeSettings = false;
                    Properties.Settings.Default.Save();
                }

                // The password is restored from the settings provider only when RememberMe is
                // saved; otherwise the field is cleared.
                Password = Properties.Settings.Default.RememberMe
                        ? Settings.Password
                        : string.Empty;

                Common.KillMessageBoxIsBusy = false;

                // The launch event is skipped when the screen is reached from logout. launch_time
                // is App.stopWatch's elapsed milliseconds.
                if (!Common.IsFromLogout)
                {
                    var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("launch_time", App.stopWatch.Elapsed.TotalMilliseconds);
                    this._mixpanelService.FireEvent(MixpanelEvents.app_launched, AtomModel.HostingID, properties);
                }

                if (Common.HasSubscription)
                {
                    _backgroundWorker.Initialize();
                }

                // Update failures are swallowed so that loading and login continue.
                try
                {
                    if (!Common.IsFromLogout)
                        await _updateViewModel.AutoUpdate(false);
                }
                catch (Exception)
                {
                }

                ConnectionStatus.ClearStatus();

                // Loading is held on through SDK init and session restore. The assignment after
                // the try block turns it off on every path that does not throw out of the method.
                IsLoading = true;

                // The result of initialization arrives through InitializingStatusChanged. The
                // handler is attached before Initialize is awaited so the notification is not
                // missed.
                if (!AtomModel.ISSDKInitialized)
                {
                    //Setting up atom sdk SITE ID and namespace
                    _atomService.InitializingStatusChanged += _atomService_InitializingStatusChanged;
                    await _atomService.Initialize("YOUR_ATOM_SECRET_KEY", "Combo_Privacy_VPN");
                }

                // The token cache and the stored login detail are read independently. The session
                // resumes without a new login only when both succeed.
                bool isTokenLoadedScussessfully = await LoadTokenFromCache();
                bool isCheckUserPresenetSuccessful = await Common.ReadUserLoginDetail(shouldCheckUserPresence: false);

                if (isTokenLoadedScussessfully && isCheckUserPresenetSuccessful)
                {
                    _fetchUserDetailsSource = FetchUserDetailsSource.already_logged_in;

                    await ProcessLoginRequest();
                }
                else
                {
                    // Guest sessions keep their cached token. Other login types are cleared, which
                    // also sets the grant-code gate again.
                    if (Common.LoginType != LoginType.Guest)
                        ClearTokenFromCache();

                    // A presence-checking read decides whether a guest account is needed. For a
                    // non-guest with no cached token, a token is first obtained from a TokenLogin
                    // code.
                    if (!await Common.ReadUserLoginDetail(shouldCheckUserPresence: true))
                    {
                        if (!isTokenLoadedScussessfully && Common.LoginType != LoginType.Guest)
                        {
                            var tokenloginreply = await _dialerToServerService.TokenLogin();

                            await AuthTokenHelper.GenerateAuthToken(tokenloginreply?.body?.code);
                            await AuthTokenHelper.GetAuthToken();
                        }

                        // The new guest's UserId becomes the UUID. Common.loginReply is replaced,
                        // so ProcessLoginRequest later sees a guest reply.
                        Common.loginReply = await this._dialerToServerService.CreateGuestAccount();
                        AtomModel.UUID = Common.loginReply.body.UserId;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                _sentryService.LoggingException(exception);

                // Example: a PelvaTecCoreException with ErrorCode 8123 yields "8123", so only the
                // analytics event is sent. Any other exception falls back to "9000", which lies
                // outside 8000–8999, so the retry dialog appears.
                string code = ExtractCodeFromException(exception);

                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(exception?.GetInnerMostMessage(), code);
                }
                else
                {
                    ShowLoginFailureMessage(exception?.GetInnerMostMessage(), 9000.ToString());
                }
                // Clears the session and sets the gate again, so a fresh grant code is accepted
                // after a failed load.
                ClearTokenFromCache();
                IsLoading = false;
            }
            IsLoading = false;
        }

        private async Task<Authentication> GetAuthenticationAfterMigration()
        {
            // Swaps the stored username and password for a token pair through the migration
            // service. It returns null when either setting is blank or the response has no body.
            if (Settings.Username.IsStringNotNullorEmptyorWhitespace() && Settings.Password.IsStringNotNullorEmptyorWhitespace())
            {
                // Migration method and fetch source are recorded first, so a failure reported
                // later carries them.
                _migrationMethod = MigrationMethod.fa_already_logged_in;
                _fetchUserDetailsSource = FetchUserDetailsSource.swap_token;
                MixpanelExtenions.SendAppRequestSwapToken(_mixpanelService, Settings?.Username?.ToLower());

                // The username is lowercased both for analytics and for the request; the password
                // is sent as stored.
                var migrateTokenResponse = await _migrationService.GetTokenAfterMigration(Settings.Username.ToLower(), Settings.Password);
                if (migrateTokenResponse?.body != null)
                    return new Authentication
                    {
                        Token = migrateTokenResponse.body.token,
                        RefreshToken = migrateTokenResponse.body.refreshToken
                    };
            }

            return null;
        }

        //To avoid sdk initialize on logout
        private void _atomService_InitializingStatusChanged(InitializingStatusModel status)
        {
            // The shared loader flag is cleared for success and failure alike. Failure also sets
            // Common.IsSdkInitializationFailed for other screens to read.
            Common.IsShowInitializingSdkLoader = false;
            if (status.IsInitializingSuccess)
            {
                //Hide loader label on ConnectWindow
                _events.PublishOnUIThreadAsync(new OnShowInitializingSdkLoader { ShowInitializingSdkLoader = false, IsSdkInitializationSuccessful = true });
            }
            else
            {
                Common.IsSdkInitializationFailed = true;
                _events.PublishOnUIThreadAsync(new OnShowInitializingSdkLoader { ShowInitializingSdkLoader = false, IsSdkInitializationSuccessful = false });
            }
            // move this logic here to start connecting with vpn after atom sdk init.
            _events.PublishOnUIThread(new OnAutoConnecAfterAppLaunch());
        }

        /// <summary>
        /// Picks one of two encoded values by ReleaseTypeCode (BETA or PRODUCTION, or else QA or
        /// DEVELOPER), decodes it from Base64 as ASCII and keeps the text before the first comma.
        /// Any other code leaves MixpanelService.Token unchanged, and every exception, including
        /// bad Base64, is swallowed.
        /// </summary>
        public void SetMixpanelToken()
        {
            try
            {
                if (Properties.Settings.Default.ReleaseTypeCode == "BETA" || Properties.Settings.Default.ReleaseTypeCode == "PRODUCTION")
                {
                    MixpanelService.Token = Encoding.ASCII.GetString(Convert.FromBase64String("MIXPANEL_TOKEN_HERE_IN_BASE64")).Split(',')[0];
                }
                else if (Properties.Settings.Default.ReleaseTypeCode == "QA" || Properties.Settings.Default.ReleaseTypeCode == "DEVELOPER")
                {
                    MixpanelService.Token = Encoding.ASCII.GetString(Convert.FromBase64String("MIXPANEL_TOKEN_HERE_IN_BASE64")).Split(',')[0];
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Buttons Action 

        public void CreateAccount()
        {
            // The URL is passed through Common.GenerateLink before the browser opens it.
            BrowserHelper.OpenBrowser(url: Common.GenerateLink("https://www.softvendor.example/vpn/"));
        }

        /// <summary>
        /// Works on Common.SelectedVpnUsername, set by ProcessLoginRequest or the switch-account
        /// dialog. It first shows a dialog for expired, disabled or inactive status, then sets
        /// AtomModel.Password from the cached secret or from a key lookup. It returns false when
        /// the lookup fails or throws, and ProcessLoginRequest then clears the session.
        /// </summary>
        public async Task<bool> ProcessLoginReply()
        {
            // A null selected user fails every status test and falls to the final branch, which
            // resets all four flags.
            if (Common.SelectedVpnUsername?.status == UserStatusCode.EXPIRED.ToString())
            {
                Common.IsExpiredUser = false;

                // Message priority: the server's expiry_reason, then the message for the
                // Resources.GigaNews gateway, then the generic expired text.
                if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.expiry_reason))
                {
                    Common.AccountExpiredMessage = Common.SelectedVpnUsername?.expiry_reason;
                    Logger.Info("ProcessLoginReply - expiry_reason - AccountExpiredMessage:" + Common.AccountExpiredMessage);
                }
                else if (AtomModel.Profile?.body?.PaymentGateway.Name == Resources.GigaNews.ToString())
                {
                    Common.AccountExpiredMessage = Resources.GigaAccountExpiredMessage;
                    Common.IsGigaNews = true;
                    Logger.Info("ProcessLoginReply - giganews -  AccountExpiredMessage:" + Common.AccountExpiredMessage);
                }
                else
                {
                    Common.AccountExpiredMessage = Resources.AccountExpiredMessage;
                    Common.IsGigaNews = false;
                    Logger.Info("ProcessLoginReply - expired -  AccountExpiredMessage:" + Common.AccountExpiredMessage);
                }

                // The spinner is stopped before each modal dialog so it does not spin behind it.
                IsLoading = false;

                // ShowMessageBox may open the switch-account dialog and call this method again for
                // the newly chosen user before this call continues.
                await ShowMessageBox(MessageBoxFor.ExpiredUser);
            }
            else if (Common.SelectedVpnUsername?.status == UserStatusCode.DISABLED.ToString())
            {
                Common.IsDisabledUser = true;

                IsLoading = false;
                await ShowMessageBox(MessageBoxFor.IsDisabledUser);
            }
            else if (Common.SelectedVpnUsername?.status == UserStatusCode.INACTIVE.ToString())
            {
                Common.IsInActiveUser = true;

                IsLoading = false;
                await ShowMessageBox(MessageBoxFor.IsInActiveUser);
            }
            else
            {
                Common.IsExpiredUser = false;
                Common.IsDisabledUser = false;
                Common.IsInActiveUser = false;
                Common.IsGigaNews = false;
            }

            // Loading is turned back on for the password step, whichever status branch ran.
            IsLoading = true;
            try
            {
                // A secret already in the saved login reply is used first, which avoids a network
                // call.
                if (Common.UserSettings.loginReply != null && Common.UserSettings.loginReply.body != null && !string.IsNullOrEmpty(Common.UserSettings.loginReply.body.Secret))
                {
                    AtomModel.Password = Descifrar.Manager.Decrypt(Common.UserSettings.loginReply.body.Secret, true);
                }
                else if (!string.IsNullOrEmpty(Common.SelectedVpnUsername?.username))
                {
                    // Without a cached secret, the encrypted key is fetched by username and UUID.
                    // A missing body or empty password leads to the failure branch.
                    var authresponse = await _dialerToServerService.GetAuthenticationKeyByUserName(Common.SelectedVpnUsername?.username, AtomModel.UUID);

                    if (authresponse.body != null && !string.IsNullOrEmpty(authresponse.body.password))
                    {
                        AtomModel.Password = Descifrar.Manager.Decrypt(authresponse.body.password, true);

                        //We are assigning the proper password so when user switch account on connectbutton.cs, password become empty and connect is done
                        try
                        {
                            Common.loginReply.body.Secret = authresponse.body.password;
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        IsLoading = false;

                        string message = authresponse?.header?.message;
                        // When the header has no message, fixed text is used. A missing response
                        // code becomes a null or empty code, which parses as 0 and so shows the
                        // retry dialog.
                        ShowLoginFailureMessage(message ?? "user/accountinfo failed", authresponse?.header?.response_code.ToString());

                        // For Id-method logins, the username field is refilled with the account
                        // email so the form is ready for another attempt.
                        if (Common.loginReply.body.Method == LoginMethod.Id.ToString())
                            Username = Common.UserEmail;

                        return false;
                    }
                }
            }
            catch (ForceLogoutException)
            {
                // A forced logout is recorded with reason migration_consent_popup and returns
                // false without a dialog.
                MixpanelExtenions.SendLogout(this._mixpanelService, SelectedInterfaceScreen.Authentication_View, LogoutReason.migration_consent_popup);
                return false;
            }
            catch (Exception ex)
            {
                string code = ExtractCodeFromException(ex);
                
                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), code);
                }
                else
                {
                    // Without a usable code, 9001 is reported, which lies outside 8000–8999, so
                    // the retry dialog appears.
                    ShowLoginFailureMessage(ex?.GetInnerMostMessage(), 9001.ToString()); 
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens SwitchAccountViewModel as a borderless, fixed-size modal centered on its owner and
        /// hidden from the taskbar, through the UI dispatcher. Any exception leads to another try,
        /// up to 3 in total, and after the third failure the method returns silently. Callers read
        /// the outcome from Common.SwitchAccountCancelled and Common.SelectedVpnUsername.
        /// </summary>
        public void ShowSwitchAccountWindow()
        {
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    var windowManager = new WindowManager();
                    dynamic settings = new System.Dynamic.ExpandoObject();
                    settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    settings.ResizeMode = ResizeMode.NoResize;
                    settings.ShowInTaskbar = false;
                    settings.WindowStyle = WindowStyle.None;
                    var switchAccount = IoC.Get<SwitchAccountViewModel>();

                    // Dispatcher.Invoke blocks until the dialog closes, so the shared selection is
                    // set by the time the method returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        windowManager.ShowDialog(switchAccount, null, settings);
                    });
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// On the free plan, as MarkFreemiumCountries set it, all channels are locked.
        /// </summary>
        private async Task MarkFreemiumChannels(List<ChannelModel> channelModels)
        {
            // Only the channel list is passed; the country and city arguments are null.
            _atomService.MarkFreemium(null, null, channelModels);
        }

        /// <summary>
        /// Freemium status is assumed when the login reply or its body is missing. A country, with
        /// its cities, is unlocked when its ISOCode equals a free entry's iso2 exactly. For
        /// non-freemium users nothing is locked and FreemiumCountries ends up empty. The VPN
        /// service keeps the same marks on every list it hands out later.
        /// </summary>
        private async Task MarkFreemiumCountries(List<CountryModel> countriesModel)
        {
            // Example: for a freemium user whose free list holds iso2 "DE", countries DE and FR
            // give AtomModel.FreemiumCountries = [DE].
            var isFreemium = Common.loginReply?.body?.IsFreemium ?? true;
            var freemiumCountries = new List<FreemiumCountriesModel>();

            if (isFreemium)
            {
                var freecountriesresponse = await _dialerToServerService.GetFreemiumCountries();

                // A missing body becomes an empty list, so no country is unlocked.
                freemiumCountries = freecountriesresponse.body?.countries ?? new List<FreemiumCountriesModel>();
            }

            // The service's free list is set before MarkFreemium runs. The shared AtomModel.Cities
            // list is passed with the countries so that cities get the same marks.
            _atomService.FreemiumCountries = isFreemium ? freemiumCountries : null;
            _atomService.MarkFreemium(countriesModel, AtomModel.Cities, null);

            AtomModel.FreemiumCountries = countriesModel.Where(x => freemiumCountries.Any(y => y.iso2 == x.ISOCode)).ToList();
        }

        /// <summary>
        /// Last login step. It fills the location lists from cache or the SDK, applies freemium
        /// marks, gives credentials to the SDK, loads dedicated IP and profile for subscribers,
        /// announces success, closes the screen and saves settings. An exception reports a failure
        /// and stops loading but does not clear the token.
        /// </summary>
        private async Task DoLogin()
        {
            try
            {
                Common.LoadUserSettings();

                // Password-method logins use the typed password. Other methods keep the
                // AtomModel.Password that ProcessLoginReply decrypted.
                if (Common.loginReply.body.Method == LoginMethod.Password.ToString())
                {
                    AtomModel.Password = Password;
                }

                AtomModel.IsLoggedIn = true;

                // Countries come from the AllCountries JSON setting. An empty setting, or JSON
                // that yields null or an empty list, falls back to the SDK query below.
                AtomModel.Countries = string.IsNullOrEmpty(Properties.Settings.Default.AllCountries) ?
                    new List<CountryModel>() :
                    JsonConvert.DeserializeObject<List<CountryModel>>(Properties.Settings.Default.AllCountries);

                if (AtomModel.Countries == null || !AtomModel.Countries.Any())
                {
                    // The continuation reads result.Result, so a failed SDK query surfaces as an
                    // exception from this await and lands in the catch.
                    await _atomService.GetCountriesWithPingByProtocol(string.Empty).ContinueWith(result => AtomModel.Countries = result.Result);
                }

                if (AtomModel.Cities == null || !AtomModel.Cities.Any())
                {
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol(string.Empty);
                }

                if (AtomModel.Channels == null || !AtomModel.Channels.Any())
                {
                    AtomModel.Channels = await _atomService.GetChannelsByProtocol(string.Empty);
                    // Color codes are applied only right after a fresh channel fetch.
                    Common.ApplyColorCodeToChannels();
                }

                // Freemium marks are applied only after all three lists are filled, since
                // MarkFreemiumCountries passes AtomModel.Cities as well.
                await MarkFreemiumCountries(AtomModel.Countries);
                await MarkFreemiumChannels(AtomModel.Channels);

                AtomModel.ClientId = Common.loginReply?.body?.ClientId?.ToString();
                // ClientId and UserToken are both set before SetCredentials is called.
                AtomModel.UserToken = await GetToken();

                this._atomService.SetCredentials();

                CalculatePreConnectionUserBaseSpeed();
                await Common.ReadRecentJson();
                // Reset first, so that for non-subscribers, or after a failed fetch, the value
                // stays null.
                AtomModel.dedicatedIP = null;

                if (Common.HasSubscription)
                {
                    try
                    {
                        // Both calls sit in a try whose catch swallows every exception, so a
                        // failed fetch leaves the profile from ProcessLoginRequest in place.
                        AtomModel.dedicatedIP = await this._dialerToServerService.GetDedicatedIpInfo();

                        AtomModel.Profile = await _dialerToServerService.GetUserProfile();

                        //log custom mixpanel event to know that getprofile option data doesn't match with dedicatedip api, when dedicatedip callback fails
                        if (AtomModel.dedicatedIP != null && AtomModel.dedicatedIP.header != null 
                            && AtomModel.dedicatedIP.body != null && AtomModel.dedicatedIP.body.dedicated_ip_detail == null && AtomModel.dedicatedIP.header.response_code == 1084
                            && AtomModel.Profile != null && AtomModel.Profile.body != null && AtomModel.Profile.body.ActiveAddons != null
                            && AtomModel.Profile.body.ActiveAddons.Any())
                        {
                            // The mismatch event fires only when the dedicated-IP reply had
                            // response_code 1084 with no detail while the profile lists an add-on
                            // whose slug, lowercased, is "dedicated_ip".
                            if (AtomModel.Profile.body.ActiveAddons.Any(x => x.Slug.ToLower() == "dedicated_ip"))
                            {
                                var properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                                properties.Add("dedicated_api_error_code", AtomModel.dedicatedIP.header.response_code);
                                properties.Add("dedicated_api_error_message", AtomModel.dedicatedIP.header.message);
                                try
                                {
                                    // Has its own try, so a failure while listing slugs still lets
                                    // the event fire without that property.
                                    properties.Add("getprofile_api_mapped_addons", AtomModel.Profile?.body.ActiveAddons.Select(x => x.Slug).ToList());
                                }
                                catch (Exception)
                                {
                                }

                                this._mixpanelService.FireEvent("app_addon_data_mismatch", AtomModel.HostingID, properties);
                            }
                        }

                        if (AtomModel.Profile?.body != null)
                        {
                            // The status flags below are recomputed only when the profile has a
                            // non-empty Status, and they overwrite what ProcessLoginReply set.
                            if (!string.IsNullOrEmpty(AtomModel.Profile?.body.Status))
                            {
                                // A null DesiredOutcome becomes false, and the same value is
                                // mirrored into ConnectionStatus.DoAchieved.
                                Common.UserSettings.IsDoAchieved = (AtomModel.Profile?.body?.DesiredOutcome).GetValueOrDefault();
                                ConnectionStatus.DoAchieved = Common.UserSettings.IsDoAchieved;


                                if (AtomModel.Profile?.body.Status == UserStatusCode.EXPIRED.ToString())
                                {
                                    Common.IsExpiredUser = false;
                                }
                                else
                                {
                                    Common.IsExpiredUser = false;
                                }


                                // The disabled, inactive and gateway flags are each set to whether
                                // the profile matches, so an earlier true value can be reset to
                                // false here.
                                if (AtomModel.Profile?.body.Status == UserStatusCode.DISABLED.ToString())
                                {
                                    Common.IsDisabledUser = true;
                                }
                                else
                                {
                                    Common.IsDisabledUser = false;
                                }

                                if (AtomModel.Profile?.body.Status == UserStatusCode.INACTIVE.ToString())
                                {
                                    Common.IsInActiveUser = true;
                                }
                                else
                                {
                                    Common.IsInActiveUser = false;
                                }

                                if (AtomModel.Profile?.body.PaymentGateway.Name == Resources.GigaNews.ToString())
                                {
                                    Common.IsGigaNews = true;
                                }
                                else
                                {
                                    Common.IsGigaNews = false;
                                }
                            }

                        }
                    }
                    catch (Exception) { }
                }

                // The success message is published before TryClose, so listeners learn of the
                // login as this screen closes.
                await this._events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { UserName = Username, IsLoginSuccessful = true });

                TryClose();
                var loggedInProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
                // "method" is always sent as null, and "login_via" carries the Username field.
                loggedInProperties.Add("method", null);
                loggedInProperties.Add("login_via", Username);
                this._mixpanelService.FireEvent(MixpanelEvents.app_logged_in, AtomModel.HostingID, loggedInProperties);

                if (Common.UserSettings != null)
                {
                    // A bit of 0 or 1 (the upper bound of Next is exclusive) is drawn once, stored
                    // in user settings and reused on every later login.
                    if (!Common.UserSettings.IsRandomBitGenerated)
                    {
                        var r = new Random();
                        Common.UserSettings.RandomBit = r.Next(0, 2);
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                        Common.UserSettings.IsRandomBitGenerated = true;
                    }
                    else
                    {
                        AtomModel.RandomBit = Common.UserSettings.RandomBit;
                    }
                }

                Common.IsUserLoggedOut = false;
                // Persists the random bit, the logged-out flag and the speed-test settings
                // together.
                Common.SaveSettings(saveSpeedTestResultSettings: true);
            }
            catch (Exception exception)
            {
                _sentryService.LoggingException(exception);
                // ExtractCodeFromException may return an empty string. The dialog then has no code
                // suffix and, since the code parses as 0, shows the retry buttons.
                ShowLoginFailureMessage(exception.GetInnerMostMessage(), ExtractCodeFromException(exception));
                IsLoading = false;
            }
        }

        /// <summary>
        /// Sends the failure analytics event first, then shows a dialog unless the code parses to
        /// 8000–8999. Examples: "8123" sends the event only; "9000" shows the dialog with " (9000)"
        /// appended; "abc" parses as 0, so the dialog appears with " (abc)" appended.
        /// </summary>
        private void ShowLoginFailureMessage(string internalError, string code)
        {
            int result;

            // A failed parse leaves result at 0, which is outside the silent range.
            int.TryParse(code, out result);

            // The null fallback affects only the analytics text. The dialog uses the generic
            // failure message in every case.
            internalError = internalError ?? Resources.LoginFailureErrorMessage;

            //mixpanel
            MixpanelExtenions.SendFailFetchUserDetails(this._mixpanelService,
                                                        internalError,
                                                        code,
                                                        _migrationMethod,
                                                        source: this._fetchUserDetailsSource,
                                                        action: this._fetchUserDetailsAction,
                                                        grantCode: this._grantCode);

            string message = Resources.LoginFailureErrorMessage;

            if (code.IsStringNotNullorEmptyorWhitespace())
            {
                message = message + " (" + code + ")";
            }

            //show retry option on few error message code to give users, ok take retry action.
            //rest all, try to ignore, it will be take care of. 
            if (!(result >= 8000 && result < 9000))
            {
                var button = MessageBoxExtended.Show(message, Resources.MessageBoxAlertCaption, MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.LoginFailureErrorButtonText, Resources.TalkToSupport, true);

                // Yes or OK only records the retry click; nothing here restarts the login. Cancel
                // or No opens the support page.
                if (button == MessageBoxResult.OK || button == MessageBoxResult.Yes)
                {
                    //Event does not added in mixpanel dashboard
                    MixpanelExtenions.SendClickRetryFetchUserDetails(this._mixpanelService);
                }
                else if (button == MessageBoxResult.Cancel || button == MessageBoxResult.No)
                {
                    BrowserHelper.OpenBrowser(url: Common.GenerateLink("https://www.softvendor.example/support/"));
                }
            }
        }

        /// <summary>
        /// The type check is exact, so subclasses of PelvaTecCoreException yield an empty string.
        /// Only codes greater than 0 are returned.
        /// </summary>
        private string ExtractCodeFromException(Exception exception)
        {
            string code = string.Empty;

            if (exception.GetType() == typeof(PelvaTecCoreException))
            {
                var errorDetails = exception as PelvaTecCoreException;

                if (errorDetails?.ErrorCode > 0)
                {
                    code = errorDetails.ErrorCode.ToString();
                }
            }

            return code;
        }

        /// <summary>
        /// Reuses the stored base speed only when it is positive and the cache time has not
        /// expired; otherwise the SDK starts a new measurement. Example: a stored speed of 0 always
        /// leads to a new measurement.
        /// </summary>
        private void CalculatePreConnectionUserBaseSpeed()
        {
            bool isValidValue = Common.UserSettings?.PreConnectionBaseSpeedOfUser > 0 ? true : false;

            // The measurement time and network-analysis flag are copied from user settings before
            // the expiry check.
            SpeedMeasurementModel.PreConnectionSpeedMeasurementTime = Common.UserSettings.PreConnectionSpeedMeasurementTime;
            AtomModel.IsEnableNetworkAnalysis = Common.UserSettings.IsEnableNetworkAnalysis;

            if (isValidValue && !SpeedMeasurementModel.IsCacheTimeExpired)
            {
                SpeedMeasurementModel.PreConnectionBaseSpeedOfUser = Common.UserSettings.PreConnectionBaseSpeedOfUser;
            }
            else
            {
                _atomService.InitializePreConnectionUserBaseSpeedMeasurementProcess();
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the services, subscribes to the aggregator and shares it with the three extended
        /// message box classes through their static EventAggregator. It also hooks
        /// App.OnNewAuthCodeRecieved and creates the via timer without starting it.
        /// </summary>
        public AuthenticationViewModel(IEventAggregator events,
            IDialerToServerService dialerToServerService,
            IAtomService atomService,
            ISentryService sentryService,
            IMixpanelService mixpanelService,
            UpdateViewModel updateViewModel,
            BackgroundWorker backgroundWorker,
            ISettingsProvider settingsProvider,
            IMigrationService migrationService,
            IFactory authFactory)
        {
            this._dialerToServerService = dialerToServerService;
            this._events = events;
            this._events.Subscribe(this);
            this._atomService = atomService;
            this._sentryService = sentryService;
            this._mixpanelService = mixpanelService;
            this._updateViewModel = updateViewModel;
            this._backgroundWorker = backgroundWorker;
            this.Settings = settingsProvider;
            this._authFactory = authFactory;
            this._migrationService = migrationService;

            MessageBoxExtended.EventAggregator = _events;
            MessageBoxExtendedVerticalButton.EventAggregator = _events;
            MessageBoxExtendedThreeVerticalButton.EventAggregator = _events;

            App.OnNewAuthCodeRecieved += App_OnNewAuthCodeRecieved;
            InitializeTimer();
        }

        private void InitializeTimer()
        {
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // 30 seconds. The first tick comes 30 s after Start and the second 60 s after.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 30);
        }

        //This method is the main actor behind show via and hide via button
        //It will hide one button via handling on condition based and give user 
        //another chance to select one or the other as login method
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // First tick: show the via buttons and wait one more interval. Second tick: stop
            // loading, stop the timer and hide them. Because IsLoginViaButton also needs
            // IsLoading, the buttons vanish whenever loading stops for any other reason.
            if (ViaTimerCount == 0)
            {
                ViaTimerCount++;
                IsLoginViaButton = true;
                return;
            }
            else
            {
                IsLoading = false;
                dispatcherTimer.Stop();
                ViaTimerCount = 0;
                IsLoginViaButton = false;
            }
        }

        #endregion

        /// <summary>
        /// Starts web login. It waits for both URLs to be ready, sets the grant-code gate, records
        /// the login type, saves the typed credentials, starts the token request and starts the via
        /// timer. The grant code comes back through App_OnNewAuthCodeRecieved or Handle.
        /// </summary>
        public async void FusionAuthLogin(bool signup = false)
        {
            try
            {
                // Await task below so this appear, when user first attempt to login
                if (!HasOAuth2UrlBeenSet || !HasLoginCallbackUrlBeenSet)
                {
                    IsLoading = true;
                    // SpinUntil runs on a pool thread and has no timeout. It returns once
                    // OnActivate's continuations have set both flags.
                    await Task.Run(() => SpinWait.SpinUntil(() => HasOAuth2UrlBeenSet && HasLoginCallbackUrlBeenSet));
                    IsLoading = false;
                }

                this._fetchUserDetailsSource = FetchUserDetailsSource.login_form;

                // The gate is set before the token request, so the code it produces is accepted.
                _shouldLoginRequestProcessed = true;
                MixpanelExtenions.SendClickLogin(this._mixpanelService, LoginVia.login_form);

                AtomModel.BeforeConnectionLocation = string.Empty;
                AtomModel.AfterConnectionLocation = string.Empty;
                AtomModel.IsBannerManuallyClosed = false;
                Common.IsFromLogout = false;
                Common.LoginType = LoginType.FusionAuth;
                IsError = false;
                // The typed username and password go to the settings provider, and the application
                // settings are then saved.
                Settings.Username = this.Username;
                Settings.Password = this.Password;
                Properties.Settings.Default.Save();
                ViaTimerCount = 0;
                IsLoginViaButton = false;
                IsLoading = true;
                MixpanelExtenions.SendRouteWebLogin(this._mixpanelService);
                AuthTokenHelper.IntiateTokenRequest(signup);

                // Start a timer (DT) that will only last 30sec
                dispatcherTimer.Start();
            }
            catch
            {
                IsLoading = false;
                await ShowMessageBox(MessageBoxFor.GenericMessageBox);
            }
        }

        /// <summary>
        /// Guest login takes its grant code from TokenLogin and passes it directly to
        /// GenerateToken, then loads the account through ProcessLoginRequest. It does not use the
        /// request gate.
        /// </summary>
        public async void FreemiumAccountLogin()
        {
            try
            {
                // Await task below so this appear, when user first attempt to login
                if (!HasOAuth2UrlBeenSet || !HasLoginCallbackUrlBeenSet)
                {
                    IsLoading = true;
                    // Same readiness wait as in FusionAuthLogin, with no timeout.
                    await Task.Run(() => SpinWait.SpinUntil(() => HasOAuth2UrlBeenSet && HasLoginCallbackUrlBeenSet));
                    IsLoading = false;
                }

                this._fetchUserDetailsSource = FetchUserDetailsSource.skip_login;

                MixpanelExtenions.SendClickLogin(this._mixpanelService, LoginVia.skip_login);

                AtomModel.BeforeConnectionLocation = string.Empty;
                AtomModel.AfterConnectionLocation = string.Empty;
                AtomModel.IsBannerManuallyClosed = false;
                Common.IsFromLogout = false;
                // With the guest login type, GenerateToken leaves AtomModel.UUID unchanged.
                Common.LoginType = LoginType.Guest;
                IsError = false;
                Settings.Username = this.Username;
                Settings.Password = this.Password;
                Properties.Settings.Default.Save();
                ViaTimerCount = 0;
                IsLoginViaButton = false;
                IsLoading = true;
                var tokenLoginResult = await this._dialerToServerService.TokenLogin();
                // The source moves to code once a code is in hand, so failures in the exchange and
                // account load are reported as code logins.
                this._fetchUserDetailsSource = FetchUserDetailsSource.code;

                if (!string.IsNullOrEmpty(tokenLoginResult?.body?.code))
                {
                    await GenerateToken(tokenLoginResult.body.code);
                    await ProcessLoginRequest();
                }
                else
                    await ShowMessageBox(MessageBoxFor.GenericMessageBox);
            }
            catch
            {
                IsLoading = false;
                await ShowMessageBox(MessageBoxFor.GenericMessageBox);
            }
        }

        /// <summary>
        /// Shows the dialog for the given case and fires the matching analytics. The code argument,
        /// -1 by default, is appended only to the account-not-available text.
        /// </summary>
        private async Task ShowMessageBox(MessageBoxFor Type, int code = -1)
        {
            var properties = new MixpanelProperties().MixPanelPropertiesDictionary;

            switch (Type)
            {
                case MessageBoxFor.ExpiredUser:
                    // Primary is only the initial value; both branches replace it with the user's
                    // choice.
                    var response = MessageBoxResponse.Primary;

                    if (Common.IsGigaNews)
                        response = ShowGigaNewsAccountExpiredMessage(Common.AccountExpiredMessage);
                    else
                        response = ShowAccountExpiredMessage(Common.AccountExpiredMessage);

                    //Mixpanel
                    properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("via", "login");

                    if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                    {
                        properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                    }

                    if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                    {
                        properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                    }

                    _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, properties);

                    // Secondary opens the switch-account dialog. A chosen username is applied and
                    // rechecked through ProcessLoginReply, which can bring this dialog back for
                    // another expired user. The boolean it returns is not used here.
                    if (!Common.AppIsExiting && response == MessageBoxResponse.Secondary)
                    {
                        ShowSwitchAccountWindow();

                        if (!Common.SwitchAccountCancelled && Common.SelectedVpnUsername != null)
                        {
                            Common.SetDefaultUserValues(Common.SelectedVpnUsername);
                            await ProcessLoginReply();
                        }
                    }
                    break;
                case MessageBoxFor.MultipleUserNameFound:
                    MessageBoxExtended.Show(Resources.ThereAreMultipeleUsernamesAssociated, Resources.MessageBoxAlertCaption,
                        MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true);

                    //Mixpanel
                    properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("login_via", Username);
                    properties.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_multiple_credentials_found, AtomModel.HostingID, properties);
                    break;
                case MessageBoxFor.IsDisabledUser:
                    // OK on the disabled dialog opens support and fires app_route_live_chat,
                    // unless the app is exiting.
                    if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled,
                        MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow, true) == MessageBoxResult.OK
                        && !Common.AppIsExiting)
                    {
                        BrowserHelper.OpenBrowser(url: "https://www.softvendor.example/support/");

                        properties = new MixpanelProperties().MixPanelPropertiesDictionary;

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                        {
                            properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                        }

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                        {
                            properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                        }

                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, properties);
                    }
                    break;
                case MessageBoxFor.IsInActiveUser:
                    // Same as the disabled case: OK opens support and fires the live-chat event,
                    // with billing cycle and gateway when known.
                    if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive,
                        MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true) == MessageBoxResult.OK
                        && !Common.AppIsExiting)
                    {
                        BrowserHelper.OpenBrowser(url: "https://www.softvendor.example/support/");

                        properties = new MixpanelProperties().MixPanelPropertiesDictionary;

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                        {
                            properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                        }

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                        {
                            properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                        }

                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, properties);
                    }
                    break;
                case MessageBoxFor.AccountNotAvailableOrTokenFetchingFailure:
                    // Contact support and Cancel both lead to the app_fail_fetch_account_info
                    // event below; only OK also opens support.
                    var result = MessageBoxExtended.Show(Resources.AccountNotAvailableMessage + code, Resources.MessageBoxSorryCaption, MessageBoxButton.OKCancel, Resources.PelvaTecAlert, false, Resources.ContactSupport, Resources.Cancel, true);

                    if (result == MessageBoxResult.OK)
                    {
                        BrowserHelper.OpenBrowser(url: "https://www.softvendor.example/support/");

                        properties = new MixpanelProperties().MixPanelPropertiesDictionary;

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
                        {
                            properties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
                        }

                        if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
                        {
                            properties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
                        }

                        _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, properties);
                    }

                    //fire events to mixpanel
                    properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("login_via", Username);
                    properties.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_fetch_account_info, AtomModel.HostingID, properties);

                    break;
                case MessageBoxFor.GenericMessageBox:
                    // The generic dialog is informational only, followed by the fail-fetch event.
                    MessageBoxExtended.Show(Resources.Somethingwentwrong, Resources.MessageBoxSorryCaption,
                        MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true);

                    //Mixpanel
                    properties = new MixpanelProperties().MixPanelPropertiesDictionary;
                    properties.Add("login_via", Username);
                    properties.Add("method", null);
                    _mixpanelService.FireEvent(MixpanelEvents.app_fail_fetch_account_info, AtomModel.HostingID, properties);
                    break;
            }
        }

        /// <summary>
        /// Reads the current token back from AuthTokenHelper after an exchange or refresh.
        /// </summary>
        private async Task<string> GetToken()
        {
            var authTokenResponse = await AuthTokenHelper.GetAuthToken();
            return authTokenResponse.Token;
        }

        public void KeyDownAction(ActionExecutionContext context)
        {
            // Ignores non-key events. Only Return calls FusionAuthLogin, whatever CanLogin says.
            if (!(context.EventArgs is System.Windows.Input.KeyEventArgs e))
                return;

            if (e.Key == System.Windows.Input.Key.Return)
                FusionAuthLogin();
        }

        /// <summary>
        /// Clears the session (which also sets the gate again), stops loading and asks the shell to
        /// show the login screen.
        /// </summary>
        private async void GoBackToAuthenticationViewModel()
        {
            ClearTokenFromCache();
            IsLoading = false;
            await this._events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowLogin = true });
        }

        /// <summary>
        /// Switches to manual code entry. The gate is left as it is, so a code later sent through
        /// OnLoginWithGrantCodeRequest is accepted only if FusionAuthLogin or ClearTokenFromCache
        /// has set it.
        /// </summary>
        public async void ActivateAuthenticationCodeScreen()
        {
            //mixpanel
            MixpanelExtenions.SendClickLogin(this._mixpanelService, LoginVia.code);

            //DT stops, so the Via button automatically disappear
            dispatcherTimer.Stop();
            //Stop spinner running
            IsLoading = false;
            IsLoginViaButton = false;
            
            await this._events.PublishOnUIThreadAsync(new OnViewAuthenticationCodeScreenRequest());
        }

        /// <summary>
        /// Returns true whenever a cached token was found. An unexpired token is handed to the
        /// authentication manager; an expired one is refreshed. An exception from the refresh
        /// propagates to OnViewLoaded's catch.
        /// </summary>
        private async Task<bool> LoadTokenFromCache()
        {
            if (AuthTokenHelper.IsAuthTokenAvailableInCache())
            {
                var storedAuthentication = AuthTokenHelper.RetrieveAuthTokenFromCache();

                if (storedAuthentication != null)
                {
                    // Copies all seven cached fields into a new Authentication, whose
                    // IsTokenExpired then decides the branch.
                    var authentication = new Authentication
                    {
                        Token = storedAuthentication.Token,
                        ExpiresIn = storedAuthentication.ExpiresIn,
                        TokenType = storedAuthentication.TokenType,
                        RefreshTokenExpiresIn = storedAuthentication.RefreshTokenExpiresIn,
                        UserId = storedAuthentication.UserId,
                        RefreshToken = storedAuthentication.RefreshToken,
                        TokenGenerationTime = storedAuthentication.TokenGenerationTime
                    };

                    if (!authentication.IsTokenExpired)
                    {
                        AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(authentication);
                    }
                    else
                    {
                        await AuthTokenHelper.GenerateTokenFromRefreshToken(authentication.RefreshToken);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Callers await the exchange before loading the account. The UUID comes from the token
        /// only for web logins. Guest UUIDs come from CreateGuestAccount.
        /// </summary>
        public async Task GenerateToken(string authGrantcode)
        {
            try
            {
                _grantCode = authGrantcode;
                // Loading is forced on and the via timer stopped, so the buttons hide while the
                // code is exchanged.
                IsLoading = true;
                //Stops the DT so Via stops showing
                dispatcherTimer.Stop();

                // Exchange grant token for access token
                this._fetchUserDetailsAction = FetchUserDetailsAction.access_token;
                await AuthTokenHelper.GenerateAuthToken(authGrantcode);
                var tempAuth = await AuthTokenHelper.GetAuthToken();
                // Only web logins take the UUID from the token's UserId.
                if (Common.LoginType == LoginType.FusionAuth)
                {
                    AtomModel.UUID = tempAuth.UserId;
                }
                // Cleared after success, so later failures are not reported as exchange failures.
                this._fetchUserDetailsAction = null;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                _sentryService.LoggingException(exception);

                // Same code mapping as OnViewLoaded, with 9000 as the fallback. The exception is
                // not rethrown after the session is cleared.
                string code = ExtractCodeFromException(exception);

                if (code.IsStringNotNullorEmptyorWhitespace())
                {
                    ShowLoginFailureMessage(exception?.GetInnerMostMessage(), code);
                }
                else
                {
                    ShowLoginFailureMessage(exception?.GetInnerMostMessage(), 9000.ToString());
                }
                ClearTokenFromCache();
                IsLoading = false;
            }
        }

        public bool IsLoginViaButton
        {
            // Example: the first tick sets the field to true, but the getter stays false once
            // IsLoading turns false.
            get => IsLoading && _isLoginViaButton;
            set
            {
                _isLoginViaButton = value;
                NotifyOfPropertyChange(() => IsLoginViaButton);
            }
        }

        /// <summary>
        /// Clears the login reply, logs out in AuthTokenHelper, empties the stored authentication
        /// JSON and saves, then sets the grant-code gate again. Every failed login path ends here,
        /// so the next code can start a login.
        /// </summary>
        private void ClearTokenFromCache()
        {
            ClearUserLoginDetailsFromCache();
            AuthTokenHelper.Logout();
            Settings.AuthenticationJson = string.Empty;
            Settings.SaveSettings();
            _shouldLoginRequestProcessed = true;
        }

        /// <summary>
        /// Nulls the shared login reply and marks the user logged out in persisted user settings.
        /// </summary>
        private void ClearUserLoginDetailsFromCache()
        {
            Common.loginReply = null;
            Common.UserSettings.IsLoggedIn = false;
            Common.SaveSettings(saveSpeedTestResultSettings: true);
        }

        /// <summary>
        /// Marks the settings as migrated, then loads the account. A stored reply is refreshed from
        /// the profile, falling back to the stored copy; without one, the profile is fetched or a
        /// guest account created. It then picks the VPN username: a single one, the one marked
        /// is_selected, or one chosen in the switch dialog. It checks it with ProcessLoginReply and
        /// finishes with DoLogin. With no usernames, DoLogin still runs, without ProcessLoginReply.
        /// </summary>
        private async Task ProcessLoginRequest()
        {
            //this is used to update old settings to new fusion auth settings.
            Properties.Settings.Default.IsLoggedInWithFusionAuth = true;
            Properties.Settings.Default.IsLoggedIn = false;
            Properties.Settings.Default.Save();
            Settings.IsUserloginWithFusionAuthAfterUpdate = true;
            Settings.SaveSettings();

            // Not a presence check; it only loads whatever login detail is stored.
            await Common.ReadUserLoginDetail(shouldCheckUserPresence: false);

            if (Common.UserSettings?.loginReply != null)
            {
                ProfileReply setloginreply = null;

                try
                {
                    // Profile failures are swallowed, so the stored reply is used instead.
                    setloginreply = await _dialerToServerService.GetUserProfile();
                }
                catch (Exception)
                {

                }

                Common.loginReply = setloginreply ?? Common.UserSettings?.loginReply; // assigning the Desired Outcome data
                AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
                Common.LoginType = Common.UserSettings.LoginType;
                // The UUID is taken from the reply body, which must be present for this line and
                // the ones below.
                AtomModel.UUID = Common.loginReply.body.UserId;
            }
            else
            {
                // Obtains the current token; the returned value is discarded.
                await GetToken();

                this._fetchUserDetailsAction = FetchUserDetailsAction.user_info;
                
                // Non-guests fetch the profile. Guests fetch it only when a presence-checking read
                // finds a stored user, and otherwise get a new guest account.
                if (Common.LoginType != LoginType.Guest || (Common.LoginType == LoginType.Guest && await Common.ReadUserLoginDetail(shouldCheckUserPresence: true)))
                {
                    Common.loginReply = await this._dialerToServerService.GetUserProfile();
                }
                else
                {
                    Common.loginReply = await this._dialerToServerService.CreateGuestAccount();
                    AtomModel.UUID = Common.loginReply.body.UserId;
                }

                AtomModel.Profile = Common.loginReply ?? AtomModel.Profile;
            }

            Common.UserEmail = Common.loginReply.body.Email;

            // Defaults come from the first VPN user before any selection. A selection made below
            // applies its own values on top.
            Common.SetDefaultUserValues(Common.loginReply.body.VPNUsers?.FirstOrDefault());

            Common.VpnUsernames = Common.loginReply.body.VPNUsers;
            // Reset, so ProcessLoginReply and the switch dialog see only the choice made below.
            Common.SelectedVpnUsername = null;

            if (Common.VpnUsernames?.Count() == 1)
            {
                Common.SelectedVpnUsername = Common.VpnUsernames?.FirstOrDefault();
                AtomModel.Username = Common.SelectedVpnUsername.username;
                Common.SetDefaultUserValues(Common.SelectedVpnUsername);

                if (!await ProcessLoginReply())
                {
                    ClearTokenFromCache();
                    IsLoading = false;
                    return;
                }
            }
            else if (Common.VpnUsernames?.Count() > 1)
            {
                // Example: VPNUsers [a (is_selected false), b (is_selected true)] selects b
                // without a dialog. If none is flagged, the user chooses.
                if (Common.VpnUsernames != null && Common.VpnUsernames.Any() && Common.VpnUsernames.Any(x => x.is_selected))
                {
                    Common.SelectedVpnUsername = Common.VpnUsernames?.FirstOrDefault(x => x.is_selected);
                    AtomModel.Username = Common.SelectedVpnUsername.username;
                    Common.SetDefaultUserValues(Common.SelectedVpnUsername);

                    if (!await ProcessLoginReply())
                    {
                        ClearTokenFromCache();
                        IsLoading = false;
                        return;
                    }
                }
                else
                {
                    // Blocks until the dialog closes. Cancelling or choosing nothing clears the
                    // session.
                    ShowSwitchAccountWindow();

                    if (Common.SwitchAccountCancelled || Common.SelectedVpnUsername == null)
                    {
                        ClearTokenFromCache();
                        IsLoading = false;
                        return;
                    }

                    AtomModel.Username = Common.SelectedVpnUsername.username;
                    Common.SetDefaultUserValues(Common.SelectedVpnUsername);

                    if (!await ProcessLoginReply())
                    {
                        ClearTokenFromCache();
                        IsLoading = false;
                        return;
                    }
                }
            }
            else
            {
                // With no VPN usernames, loading stops and, for Id logins, the email is put in the
                // username field, then DoLogin still runs.
                IsLoading = false;

                if (Common.loginReply.body.Method == LoginMethod.Id.ToString())
                    Username = Common.UserEmail;
            }

            await DoLogin();
        }

        /// <summary>
        /// Records the code source, then uses the same handler as App.OnNewAuthCodeRecieved, so the
        /// gate applies here too.
        /// </summary>
        public void Handle(OnLoginWithGrantCodeRequest request)
        {
            _fetchUserDetailsSource =  FetchUserDetailsSource.code;
            App_OnNewAuthCodeRecieved(request.GrantCode);
        }

        /// <summary>
        /// Set true by OnActivate's continuations; both must be true before either login method
        /// goes on.
        /// </summary>
        public bool HasOAuth2UrlBeenSet { get; private set; }
        public bool HasLoginCallbackUrlBeenSet { get; private set; }
    }
}
