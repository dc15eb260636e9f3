/*
 * Acts as the top-level screen conductor, switching between the splash, authentication,
 * authentication-code and dashboard screens in response to messages from the Caliburn event
 * aggregator. Login and logout messages change the active screen and keep IsLoggedIn in step with
 * AtomModel.IsLoggedIn. The tray Exit item and exit requests go through QuitAndDisconnect or
 * QuitAndDontDisconnect, which persist the user's choice, optionally stop the "Atom Service"
 * Windows service on a background task, and shut the application down. The constructor wires
 * service, tray, toast and deep-link events, and much of the shared state lives in the static
 * Common, AtomModel and settings objects.
 */
using WIN = System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Entity.Delegates;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;
using Microsoft.Toolkit.Uwp.Notifications;
using ServiceController = System.ServiceProcess.ServiceController;
using Newtonsoft.Json;
using System.IO;
using PelvaTec.App.Extension;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using NotificationCenter.Infrastructure;

namespace PelvaTec.App.ViewModels
{
    public class ShellViewModel : Conductor<Screen>.Collection.OneActive, IHandle<OnLoginAttemptMessage>, IHandle<OnViewAuthenticationCodeScreenRequest>, IHandle<OnViewActivateLoginScreenOnCancelRequest>, IHandle<OnShowOverlay>, IHandle<OnLogoutAttemptMessage>, IHandle<OnAppExitRequest>, IHandle<DeepLinksOnAutoLaunch>, IHandle<OnForcedLogoutRequest>, IHandle<OnNavigateToUrl>
    {
        /// <summary>
        /// Subscribed in the constructor, so every IHandle method below receives messages published
        /// on it; also used to publish user-switch, loader and speed-test messages.
        /// </summary>
        private IEventAggregator _eventAggregator;
        private IAtomService _atomService;
        private IMixpanelService _mixpanelService;
        private ISentryService _sentryService;
        public ICachingService CachingService { get; }
        public ISettingsProvider Settings { get; }
        private IPureLinkEngine _pureLinkEngine;
        /// <summary>
        /// Mirrors AtomModel.IsLoggedIn. Both are set together on successful login and cleared
        /// together in DoLogout.
        /// </summary>
        private bool _isLoggedIn;
        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            set
            {
                _isLoggedIn = value;
                NotifyOfPropertyChange(() => IsLoggedIn);
            }
        }

        /// <summary>
        /// Toggled only by ChangeFlow.
        /// </summary>
        private bool _flowRTL;
        public bool FlowRTL
        {
            get { return _flowRTL; }
            set
            {
                _flowRTL = value;
                NotifyOfPropertyChange(() => FlowRTL);
            }
        }

        /// <summary>
        /// for auth server login message
        /// </summary>
        /// <param name="message"></param>
        public void Handle(OnLoginAttemptMessage message)
        {
            // The flags are checked in a fixed order: ShowLogin wins over IsLoginSuccessful, which
            // wins over ShowCodeScreen, so only one screen is activated per message. IsCenter is
            // checked separately and can apply with any branch.
            if (message.ShowLogin)
            {
                ActivateItem(IoC.Get<AuthenticationViewModel>());
            }
            else if (message.IsLoginSuccessful)
            {
                // Brings the window back before the dashboard is shown, since login can finish
                // while the app sits in the tray.
                Common.ShowAppFromTaskBar();

                // For a sign-up, the user is alerted and sent to the payment page with
                // _user_email_ replaced by the escaped Common.UserEmail. The flag is then cleared so
                // this happens once.
                if (Common.IsFromSignUp)
                {
                    MessageBoxExtended.Show("You will now be redirected to the payment website. Please login again after completing the payment process.", "Attention",
                    MessageBoxButton.OK, "", false, "", "", true, false, false, false, false, false, false);

                    BrowserHelper.OpenBrowser("", "https://www.vendor.example/buyvpn/?useremail=_user_email_".Replace("_user_email_", Uri.EscapeDataString(Common.UserEmail ?? string.Empty)));
                    Common.IsFromSignUp = false;
                }

                // The dashboard is activated before the logged-in flags are set, and after any
                // sign-up browser redirect has been started.
                ActivateItem(IoC.Get<DashboardViewModel>());
                IsLoggedIn = true;
                AtomModel.IsLoggedIn = true;
            }
            else if (message.ShowCodeScreen)
            {
                Common.ShowAppFromTaskBar();
                ActivateItem(IoC.Get<AuthenticationCodeViewModel>());
            }
            // Recentres the window with the same work-area calculation used at startup.
            if (message.IsCenter)
            {
                CenterWindow();
            }
        }

        /// <summary>
        /// for auth server login message
        /// </summary>
        /// <param name="message"></param>
        public void Handle(OnViewAuthenticationCodeScreenRequest request)
        {
            ActivateItem(IoC.Get<AuthenticationCodeViewModel>());
        }

        /// <summary>
        /// on log out attempt
        /// </summary>
        /// <param name="message"></param>
        public async void Handle(OnLogoutAttemptMessage message)
        {
            // When ClearTrayIcon is set, the tray cleanup waits 3 seconds first. If IsLogoutUser
            // is also set, Logout runs only after that wait and cleanup, and DoLogout repeats the
            // same tray removal and settings save.
            if (message.ClearTrayIcon)
            {
                await Task.Delay(3000);
                Common.RemoveMenuItem("connect");
                Common.RemoveRecentsFromTrayOnLogout();
                await Common.SaveSettings(isRecentsUpdated: true);
            }

            // Logout may still show a confirmation prompt, so this flag does not guarantee that
            // the user ends up logged out.
            if (message.IsLogoutUser)
            {
                Logout();
            }
        }
        /// <summary>
        /// show login screen
        /// </summary>
        /// <param name="message"></param>
        public void Handle(OnViewActivateLoginScreenOnCancelRequest request)
        {
            ActivateItem(IoC.Get<AuthenticationViewModel>());
        }

        //Show Loader

        private bool _ShowOverlay;
        public bool ShowOverlay
        {
            get
            {
                return _ShowOverlay;
            }
            set
            {
                _ShowOverlay = value;
                NotifyOfPropertyChange(() => ShowOverlay);
            }
        }

        public void Handle(OnShowOverlay message)
        {
            ShowOverlay = message.ShowOverlayScreen;
        }


        public void Handle(OnNavigateToUrl request)
        {
            // The null-conditional passes null to NavigateTo when the request itself is null.
            NavigateTo(request?.UrlName);
        }

        public void Handle(OnAppExitRequest request)
        {
            // ShouldRelaunch is passed through unchanged to either quit path, and from there to
            // ExitApp.
            if (request.ShouldDisconnect)
            {
                QuitAndDisconnect(request.ShouldRelaunch);
            }
            else
            {
                QuitAndDontDisconnect(request.ShouldRelaunch);
            }
        }

        public void Handle(OnForcedLogoutRequest request)
        {
            // Skips the logout when AtomModel.IsLoggedIn is already false. After DoLogout has
            // cleared that flag, a repeated forced-logout request does nothing.
            if (AtomModel.IsLoggedIn)
            {
                Logout(true);
            }
        }

        public void ChangeFlow()
        {
            // Each call reverses the layout direction, so two calls restore the original value.
            FlowRTL = !FlowRTL;
        }

        public void NavigateTo(string urlName)
        {
            string url = string.Empty;

            // Matching ignores case because the name is lower-cased first. For example, "UrlFAQ"
            // becomes "urlfaq" and matches the second case. A name not listed leaves url as
            // string.Empty, and that empty string is still passed to BrowserHelper.OpenBrowser.
            switch (urlName.ToLower())
            {
                case "urlchat":
                    url = "https://www.vendor.example/support/";
                    break;
                case "urlfaq":
                    url = "https://authentication.vendor.example/faq";
                    break;
                case "urlideaforum":
                    url = "https://ideas.provider.example/forums/204643-windows";
                    break;
                case "urlforgotpassword":
                    url = "https://www.provider.example/applinks/forgotpassword";
                    break;
                case "loginscreensignup":
                    url = "https://www.vendor.example/vpn/";
                    break;
                case "urlfeedback":
                    url = "https://www.provider.example/applinks/feedback";
                    // Only the feedback link also records an analytics event, tagged with the
                    // current hosting ID.
                    _mixpanelService.FireEvent(MixpanelEvents.app_submit_feedback, AtomModel.HostingID);
                    break;
                case "urlmemberarea":
                    // The member-area templates go through Common.GenerateLink rather than being
                    // opened as written.
                    url = Common.GenerateLink("https://www.provider.example/applinks/home?_username__uuid__token_");
                    break;
                case "urlmemberareasupportticket":
                    url = Common.GenerateLink("https://www.provider.example/applinks/tickets?_username__uuid__token_");
                    break;
                case "urlgetaddon":
                    url = Common.GenerateLink(Constants.UrlMemberAreaAddons);
                    break;
            }

            BrowserHelper.OpenBrowser("", url);
        }

        /// <summary>
        /// Perform AUTH server and app part of logout count less than 3
        /// </summary>
        public async void Logout(bool isForced = false)
        {            
            // Users of LoginType.User are logged out with no prompt. The VPN is disconnected if
            // connected, the analytics logout is sent, and the method returns before the isForced
            // check.
            if (Common.LoginType == LoginType.User)
            {
                if (AtomModel.IsConnected)
                {
                    _atomService.Disconnect(true);
                }

                _mixpanelService.SendLogout(SelectedInterfaceScreen.LoginScreen, LogoutReason.profile);
                DoLogout();
                return;
            }

            // A forced logout disconnects first, then shows a message with only an OK button, so
            // the user cannot cancel it.
            if (isForced)
            {
                if (AtomModel.IsConnected)
                {
                    _atomService.Disconnect(true);
                }

                MessageBoxExtended.Show(Resources.ForcedLogoutMessage, Resources.MessageBoxAlertCaption,
                    MessageBoxButton.OK, Resources.PelvaTecAlert);

                _mixpanelService.SendLogout(SelectedInterfaceScreen.LoginScreen, LogoutReason.profile);
                DoLogout();
            }
            else if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                // Connected or still connecting: the warning asks whether to log out, and Cancel
                // leaves everything as it is.
                string message = Resources.LogoutOnConnected;

                // The window is restored first so the prompt is visible even if the app was hidden
                // in the tray.
                Common.ShowAppFromTaskBar();
                var result = MessageBoxExtended.Show(message, Resources.Warning,
                    MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.Logout, Resources.Cancel);

                // Both Yes and OK count as confirmation, because the custom message box may return
                // either for its affirmative button.
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    // Only an established connection is disconnected here. A connection still in
                    // progress is not disconnected by this branch; DoLogout checks IsConnected
                    // again afterwards.
                    if (AtomModel.IsConnected)
                    {
                        _atomService.Disconnect(true);
                    }

                    _mixpanelService.SendLogout(SelectedInterfaceScreen.LoginScreen, LogoutReason.profile);
                    DoLogout();
                }
            }
            else
            {
                // Not connected: a plain confirmation is shown, and only Yes or OK proceeds to
                // DoLogout.
                var result = MessageBoxExtended.Show(Resources.LogoutPopupDescription, Resources.Caution,
                    MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.Yes, Resources.No);

                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    _mixpanelService.SendLogout(SelectedInterfaceScreen.LoginScreen, LogoutReason.profile);
                    DoLogout();
                }
            }
        }
        /// <summary>
        /// Perform AUTH server and app part of logout
        /// </summary>
        /// 
        public async void DoLogout()
        {
            // Resets the session state held in Common and AtomModel, replacing the profile with a
            // new empty ProfileReply so later reads find an object instead of the previous user's
            // data. LoadFastestServer is turned back on for the next session.
            Common.UtcError = null;
            Common.IsFromLogout = true;
            Common.UserPressedLogout = true;
            IsLoggedIn = false;
            AtomModel.IsLoggedIn = false;
            Common.IsExpiredUser = false;
            Common.IsGigaNews = false;
            Common.IsDisabledUser = false;
            Common.IsInActiveUser = false;
            Common.KillMessageBoxIsBusy = false;
            AtomModel.Profile = new Entity.Models.DTO.ProfileReply();
            AtomModel.BeforeConnectionLocation = string.Empty;
            AtomModel.AfterConnectionLocation = string.Empty;
            Common.LoadFastestServer = true;
            Common.IsUserLoggedOut = true;

            // Checked again because DoLogout can be reached directly, not only through Logout.
            if (AtomModel.IsConnected)
            {
                _atomService.Disconnect(true);
            }

            // Stored credentials are kept only when RememberMe is set. Otherwise both username and
            // password are blanked.
            if (!Properties.Settings.Default.RememberMe)
            {
                Settings.Username = String.Empty;
                Settings.Password = String.Empty;
            }

            AtomModel.IsBannerManuallyClosed = false;
            // IsLoggedIn was set to false above, so false is what gets persisted here.
            Properties.Settings.Default.IsLoggedInWithFusionAuth = IsLoggedIn; //cannot perform logout operation on auth server so on next startup it will be prompted to login
            Settings.AuthenticationJson = null;
            Properties.Settings.Default.Save();
            AuthTokenHelper.Logout();
            // IsReinitialize = false tells subscribers that the user changed without asking for a
            // full reinitialization. The login screen is activated right after this publish.
            _eventAggregator.PublishOnUIThread(new OnUserSwitchedRequest() { IsReinitialize = false });
            ActivateItem(IoC.Get<AuthenticationViewModel>());
            Common.RemoveMenuItem("connect");
            Common.RemoveRecentsFromTrayOnLogout();
            await Common.SaveSettings(isRecentsUpdated: true);
        }
        /// <summary>
        /// Closing the shell hides and minimizes the main window instead. The callback is never
        /// called, so the shell is kept open and the app carries on in the background.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            Application.Current.MainWindow.Visibility = Visibility.Hidden;
            Application.Current.MainWindow.ShowInTaskbar = true;

            // The minimize-to-tray toast is skipped when an exit is in progress or the user turned
            // it off. Its "minimize_to_tray" argument is matched in
            // ToastNotificationManagerCompat_OnActivated.
            if (!Common.AppIsExiting && Common.UserSettings.IsShowMinimizeToTrayNotification)
            {
                Common.ShowToastWithButton(Resources.AppTitle, Resources.MinimizeToTrayNotification,
                    Resources.MinimizeToTrayNotificationButton, "minimize_to_tray");
            }
        }
        /// <summary>
        /// Hooked to Common.exitEventHandler in the constructor, so it runs when the tray Exit item
        /// is chosen.
        /// </summary>
        private void OnTrayContextMenuExit_Click(object sender, EventArgs e)
        {
            // A confirmation is needed only while a VPN session is up or being set up. Otherwise
            // the app shuts down directly in the else branch.
            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                string exitMessage = Resources.ExitMessage;

                Common.ShowAppFromTaskBar();

                // The prompt shows unless the user chose not to see it again. In that case the
                // stored QuitAndDisconnect preference, written by the two quit methods, decides
                // instead.
                if (!Common.UserSettings.IsDontShowMessageAgain)
                {
                    var exitResult = MessageBoxExtended.Show(exitMessage, Resources.MessageBoxCaptionExitNotification,
                   MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.Yes, Resources.No, true, false, false, false, false, true);


                    // None means the dialog was dismissed without a choice. Returning here aborts
                    // the exit and also skips setting AppIsExiting.
                    if (exitResult == MessageBoxResult.None)
                    {
                        return;
                    }

                    // OK leads to disconnect-and-quit. Any other result, including No, quits while
                    // leaving the VPN connected.
                    if (exitResult == MessageBoxResult.OK)
                    {
                        QuitAndDisconnect();
                    }
                    else
                    {
                        QuitAndDontDisconnect();
                    }
                }
                else if (Common.UserSettings.QuitAndDisconnect)
                {
                    // Reuses the remembered choice without asking.
                    QuitAndDisconnect();
                }
                else
                {
                    QuitAndDontDisconnect();
                }
            }
            else
            {
                // Nothing is connected, so settings are saved and the tray icon disposed before
                // the application shuts down.
                Properties.Settings.Default.Save();
                ShowNotificationOnAppExit();
                Common.NotifyIcon.Dispose();
                // The service stop runs on a thread-pool task, so Shutdown below is not held up
                // while WaitForStatus blocks until the service reports Stopped.
                Task.Run(() =>
                {
                    // When KeepAtomServiceRunning is set, the service is left running.
                    if (!Common.UserSettings.KeepAtomServiceRunning)
                    {
                        ServiceController service = new ServiceController("Atom Service");
                        if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                        {
                            service.Stop();
                            service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
                        }
                    }
                });

                Application.Current.Shutdown();
            }

            // Set on every path that gets here, including the two quit methods. CanClose reads
            // this flag to suppress the minimize-to-tray toast.
            Common.AppIsExiting = true;
        }

        /// <summary>
        /// The window is hidden first, so the user does not see the 5-second pause. The choice to
        /// disconnect is persisted so later exits can reuse it when the prompt is turned off.
        /// </summary>
        private void QuitAndDisconnect(bool isRelaunch = false)
        {
            MinimizeToTray();
            Common.UserSettings.QuitAndDisconnect = true;
            Common.SaveSettings(true);
            // The disconnect is requested, then ApplyDelay holds this thread for 5 seconds before
            // settings are saved and the service is stopped.
            _atomService.Disconnect(true);
            ApplyDelay(5);
            Properties.Settings.Default.Save();

            // Same background stop as in the tray Exit handler; ExitApp is called without waiting
            // for it to finish.
            Task.Run(() =>
            {
                if (!Common.UserSettings.KeepAtomServiceRunning)
                {
                    ServiceController service = new ServiceController("Atom Service");
                    if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped);
                    }
                }
            });

            // The tray icon is disposed after ExitApp has already called Shutdown.
            ExitApp(isRelaunch);
            Common.NotifyIcon.Dispose();
        }

        /// <summary>
        /// Leaves the VPN connection up. It stores QuitAndDisconnect = false so the next exit
        /// without a prompt also keeps the connection.
        /// </summary>
        private void QuitAndDontDisconnect(bool isRelaunch = false)
        {
            MinimizeToTray();
            Common.UserSettings.QuitAndDisconnect = false;
            Common.SaveSettings(true);

            // The notice is shown only when KeepAtomServiceRunning is off. This path does not stop
            // the service either way.
            if (!Common.UserSettings.KeepAtomServiceRunning)
            {
                MessageBoxExtended.Show("Atom service is running in the background while you are connected", Resources.PelvaTecAlert,
                    MessageBoxButton.OK, Resources.PelvaTecAlert);
            }

            Properties.Settings.Default.Save();
            ExitApp(isRelaunch);
            Common.NotifyIcon.Dispose();
        }

        /// <summary>
        /// With relaunch, PelvaTec.Launcher.exe is started hidden from the app's own folder with
        /// the argument "none". A failure to start it is reported, and shutdown still happens. The
        /// exit toast is shown only when not relaunching.
        /// </summary>
        private static void ExitApp(bool isRelaunch)
        {
            if (isRelaunch)
            {
                try
                {
                    string mainAppDirectoryPath = Path.GetDirectoryName(Application.ResourceAssembly.Location);
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
                    {
                        Arguments = "none",
                        FileName = Path.Combine(mainAppDirectoryPath, "PelvaTec.Launcher.exe"),
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                        WorkingDirectory = mainAppDirectoryPath,
                    });
                }
                catch (Exception ex)
                {
                    PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                }
            }
            // The null-conditional skips Shutdown when there is no current Application. The exit
            // toast is requested after the Shutdown call.
            Application.Current?.Shutdown();
            if (!isRelaunch)
            {
                ShowNotificationOnAppExit();
            }
        }

        private static void ShowNotificationOnAppExit()
        {
            Common.ShowToast(Resources.AppTitle, Resources.BackgroundProcessesNotification);
        }

        /// <summary>
        /// Spins on the calling thread, with no sleeping, until the given number of seconds has
        /// passed on the UTC clock. For example, ApplyDelay(5) started at 10:00:00.0 exits on the
        /// first check at or after 10:00:05.0. The thread is busy for the whole wait.
        /// </summary>
        private void ApplyDelay(int seconds)
        {
            DateTime current = DateTime.UtcNow;

            bool isTimeSpanReached = false;

            while (!isTimeSpanReached)
            {
                if ((DateTime.UtcNow - current).TotalSeconds >= seconds)
                {
                    isTimeSpanReached = true;
                }
            }
        }

        /// <summary>
        /// Publishes from a thread-pool task, so the caller returns at once and the message reaches
        /// subscribers on the UI thread.
        /// </summary>
        private void ShowLoader(bool show)
        {
            Task.Run(async () =>
            {
                await _eventAggregator.PublishOnUIThreadAsync(new OnShowLoader() { ShowLoader = show });
            });
        }


        /// <summary>
        /// Hooked to Common.NotifyIcon_MouseDoubleClick. Any exception from restoring the window is
        /// reported to the error logger rather than allowed to escape.
        /// </summary>
        private void NotifyIcon_MouseDoubleClick(object sender, WIN.MouseEventArgs e)
        {
            try
            {
                Common.ShowAppFromTaskBar();
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }

        }

        /// <summary>
        /// Set to true by CenterWindow after WindowLeft and WindowTop have been computed.
        /// </summary>
        private bool _isShowWindow;
        public bool IsShowWindow
        {
            get
            {
                return _isShowWindow;
            }
            set
            {
                _isShowWindow = value;
                NotifyOfPropertyChange(() => IsShowWindow);
            }
        }

        /// <summary>
        /// Backing fields for WindowLeft and WindowTop, which CenterWindow fills in screen
        /// coordinates of the work area.
        /// </summary>
        private double _windowLeft, _windowTop;

        public double WindowLeft
        {
            get
            {
                return _windowLeft;
            }
            set
            {
                _windowLeft = value;
                NotifyOfPropertyChange(() => WindowLeft);
            }
        }

        public double WindowTop
        {
            get
            {
                return _windowTop;
            }
            set
            {
                _windowTop = value;
                NotifyOfPropertyChange(() => WindowTop);
            }
        }

        #region OnViewLoaded

        /// <summary>
        /// Startup order: title, centring, loading the P2P country rankings, hooking window
        /// activation, then the splash screen. After a fixed 3-second wait the authentication
        /// screen replaces the splash, whether or not anything else has finished.
        /// </summary>
        protected async override void OnViewLoaded(object view)
        {

            base.OnViewLoaded(view);

            Application.Current.MainWindow.Title = App.AppName;
            CenterWindow();
            GetCountryTagsAndRank();
            // Subscribed once per view load; each activation of the main window then runs
            // Common.ShowAppFromTaskBar.
            Application.Current.MainWindow.Activated += MainWindow_Activated;
            ActivateItem(IoC.Get<SplashViewModel>());

            await Task.Delay(3000);

            ActivateItem(IoC.Get<AuthenticationViewModel>());



        }

        #endregion

        #region OnActivated

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            Common.ShowAppFromTaskBar();
        }


        #endregion

        #region IsAppUpdated

        /// <summary>
        /// Compares the version recorded for this executable with the running ProductVersion.
        /// Nothing recorded means first registration. A newer running version records an
        /// app_updated event with "from" and "to" and re-registers the program. An equal or lower
        /// version changes nothing.
        /// </summary>
        public void IsAppUpdated()
        {
            string exeName = PelvaTec.Service.Helper.Common.ExeName;
            string lastVersion = Utilities.GetLastAppVersion(exeName);
            string currentVersion = PelvaTec.Service.Helper.Common.ProductVersion;

            if (string.IsNullOrEmpty(lastVersion))
            {
                Utilities.RegisterProgram(exeName, currentVersion);
            }
            else
            {
                // Only the part before the first '-' is parsed, so a version such as "2.1.0-beta"
                // is compared as 2.1.0. Version needs two to four dot-separated numbers.
                Version lV = new Version(lastVersion.Split('-')[0]);
                Version cV = new Version(currentVersion.Split('-')[0]);

                // Example: last "2.1.0-beta" and current "2.2.0" give 2.1.0 < 2.2.0, so CompareTo
                // is negative and the update is recorded.
                if (lV.CompareTo(cV) < 0)
                {
                    Dictionary<string, object> MixPanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;

                    MixPanelPropertiesDictionary.Add("from", lastVersion);
                    MixPanelPropertiesDictionary.Add("to", currentVersion);

                    _mixpanelService.FireEvent(MixpanelEvents.app_updated, AtomModel.HostingID, MixPanelPropertiesDictionary);

                    // The old registration is removed before the new version is registered.
                    Utilities.RemoveProgram(exeName);
                    Utilities.RegisterProgram(exeName, currentVersion);
                }
            }
        }



        #endregion

        /// <summary>
        /// Fields are assigned before any handler is attached, so the handlers find their services
        /// set. Subscribing to the aggregator is what routes the messages in the IHandle list to
        /// this instance.
        /// </summary>
        public ShellViewModel(IEventAggregator eventAggregator, IAtomService atomService, IMixpanelService mixpanelService, ISentryService sentryService, ICachingService cachingService, ISettingsProvider settings, IPureLinkEngine pureLinkEngine)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);
            _atomService = atomService;
            _mixpanelService = mixpanelService;
            _sentryService = sentryService;
            CachingService = cachingService;
            _pureLinkEngine = pureLinkEngine;


            Settings = settings;

            //Subscribe to atom service events
            _atomService.SpeedMeasurmentData += AtomService_SpeedMeasurmentData;
            // Both speed-test callbacks forward their results to the UI as
            // OnSpeedMeasurementResponse messages.
            _atomService.SpeedMeasurementError += AtomService_SpeedMeasurementError;

            //Plug in atom delegates for further processing
            Common.exitEventHandler += OnTrayContextMenuExit_Click;

            // Links tray double-clicks and the tray Exit item (hooked just above) to this view
            // model.
            Common.NotifyIcon_MouseDoubleClick += NotifyIcon_MouseDoubleClick;

            // Deep links delivered to App go straight to the link engine through
            // App_OnPureLinksRecieved.
            App.OnPureLinksRecieved += App_OnPureLinksRecieved;
            // Toast button clicks come back through this handler, including the minimize-to-tray
            // toast shown by CanClose.
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;
            Common.InitializeTrayIcon();

            // Cache initialization runs on a thread-pool task so construction does not wait for
            // it.
            Task.Run(() => { CachingService.Initialize(); });
        }

        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            // Only the "minimize_to_tray" argument, the one set in CanClose, is acted on. A null
            // event or any other argument is ignored.
            if (e?.Argument == "minimize_to_tray")
            {
                _eventAggregator.PublishOnUIThreadAsync(new OnChangeShowMinimizeToTrayNotificationSetting());
            }
        }

        private void CenterWindow()
        {
            Rect sp = SystemParameters.WorkArea;
            // Centres the window inside the work area, which excludes the taskbar. Example: work
            // area width 1920 at left 0 with a 400-wide window gives (1920 − 400) / 2 + 0 = 760.
            WindowLeft = (sp.Width - Application.Current.MainWindow.Width) / 2 + sp.Left;
            WindowTop = (sp.Height - Application.Current.MainWindow.Height) / 2 + sp.Top;

            IsShowWindow = true;
        }

        /// <summary>
        /// Removes the window from the taskbar and hides it. Any exception is logged and the call
        /// returns normally.
        /// </summary>
        public void MinimizeToTray()
        {
            try
            {
                // Skipped when there is no current Application, for example once shutdown has
                // progressed.
                if (Application.Current != null)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                    Application.Current.MainWindow.ShowInTaskbar = false;
                    Application.Current.MainWindow.Hide();

                    // The minimized state and hidden visibility are applied again after Hide.
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                    Application.Current.MainWindow.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);

            }
        }

        /// <summary>
        /// Unlike MinimizeToTray, this keeps the window's taskbar button.
        /// </summary>
        public void MinimizeToTaskBar()
        {
            try
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                Application.Current.MainWindow.ShowInTaskbar = true;
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// On a missing file or invalid JSON, the exception is logged and
        /// Common.p2P_CountryRankings keeps its previous value.
        /// </summary>
        public void GetCountryTagsAndRank()
        {
            try
            {
                // The rankings file is read from the application root folder.
                Common.p2P_CountryRankings = JsonConvert.DeserializeObject<P2pCountryRanking>(File.ReadAllText(Path.Combine(Common.ApplicationRootPath, "countries_p2p_sorting.json")));
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        #region Speed Measurement

        /// <summary>
        /// Event Fired by AtomService When it receivers the speed measurement data
        /// </summary>
        /// <param name="speedMeasurementData"></param>
        /// <param name="speedMeasurementType"></param>
        private void AtomService_SpeedMeasurmentData(SpeedMeasurement speedMeasurementData, SpeedMeasurementType speedMeasurementType)
        {
            // A result clears the "started" flag that matches its measurement type. PreConnection
            // and FastestServerDuringConnection share one flag, and DuringConnection has its own.
            // Other types clear neither, but every result is still published.
            if (speedMeasurementType == SpeedMeasurementType.PreConnection || speedMeasurementType == SpeedMeasurementType.FastestServerDuringConnection)
            {
                SpeedMeasurementModel.IsConnectionSpeedTestProcessStarted = false;
            }
            else if (speedMeasurementType == SpeedMeasurementType.DuringConnection)
            {
                SpeedMeasurementModel.IsDuringConnectionSpeedTestProcessStarted = false;
            }

            _eventAggregator.PublishOnUIThreadAsync(new OnSpeedMeasurementResponse() { speedMeasurementData = speedMeasurementData, speedMeasurementType = speedMeasurementType });
        }

        /// <summary>
        /// Event Fired by AtomService When it receivers the error during the speed measurement
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="speedMeasurementType"></param>
        private void AtomService_SpeedMeasurementError(string errorMessage, SpeedMeasurementType speedMeasurementType)
        {
            // Only the error flag and the measurement type are sent. The error message text is not
            // included in the published response.
            _eventAggregator.PublishOnUIThreadAsync(new OnSpeedMeasurementResponse()
            {
                IsErrorOccuredDuringSpeedMeasurement = true,
                speedMeasurementType = speedMeasurementType
            });
        }

        #endregion

        #region PureLinks

        /// <summary>
        /// Called both for links raised by App and for links queued during auto-launch.
        /// </summary>
        private void App_OnPureLinksRecieved(string PureLinkUrlFromUser)
        {
            _pureLinkEngine.Process(PureLinkUrlFromUser);
        }

        /// <summary>
        /// Expects one message per queued link; any links left in the queue wait for further
        /// messages.
        /// </summary>
        public void Handle(DeepLinksOnAutoLaunch message)
        {
            try
            {
                // Takes at most one queued link per message. A null or empty queue does nothing,
                // and exceptions from processing are reported.
                if (Common.DeepLinksQueue?.Count > 0 && Common.DeepLinksQueue.TryDequeue(out string link))
                {
                    // The link goes through the same path as a live deep link from App.
                    App_OnPureLinksRecieved(link);
                }
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }
        #endregion
    }
}
