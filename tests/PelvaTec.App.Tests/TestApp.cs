using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using NotificationCenter.Controls.ViewModels;
using PelvaTec.App.Engine;
using PelvaTec.App.Factory;
using PelvaTec.App.Handlers;
using PelvaTec.App.Helper;
using PelvaTec.App.Interface;
using PelvaTec.App.ViewModels;
using PelvaTec.Core.Factory;
using PelvaTec.Core.Interfaces;
using PelvaTec.Descifrar.Infrastructure;
using PelvaTec.Entity.Models;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using Stubs.Backend;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// The program as it starts: the container filled the way Bootstrapper.Configure fills it
    /// (Mono cannot load the Bootstrapper class: it overrides a WPF signature), what
    /// App.OnStartup sets, the settings in a temporary folder, dialogs recorded instead of shown,
    /// and the back-end stand-in on a free port of 127.0.0.1. Built once per run; every test
    /// calls Start, which also ends the previous test's session.
    /// </summary>
    internal static class TestApp
    {
        private static readonly object gate = new object();
        private static bool started;

        public static RecordingWindowManager Windows { get; } = new RecordingWindowManager();

        public static RecordingBrowser Browser { get; } = new RecordingBrowser();

        public static BackendServer Backend { get; private set; }

        public static void Start()
        {
            lock (gate)
            {
                if (!started)
                {
                    started = true;
                    StartBackEnd();
                    Configure();
                    OnStartup();
                }
                AuthTokenHelper.Logout();
                Common.loginReply = null;
                Common.LoginType = Entity.Enums.LoginType.FusionAuth;
                Common.SelectedVpnUsername = null;
                Common.UserSettings = new UserSettingsModel();
                AtomModel.Profile = null;
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.IsSplitEnable = false;
                Windows.Shown.Clear();
                Browser.Opened.Clear();
                Windows.User = model => { };
            }
        }

        /// <summary>
        /// The back-end stand-in on a free port, named by the BackendBaseUrl and SentryDsn
        /// settings, and a settings folder of this run's own; both go when the run ends.
        /// </summary>
        private static void StartBackEnd()
        {
            var directory = Path.Combine(Path.GetTempPath(), "quatevik-tests-" + Guid.NewGuid().ToString("N"));
            SettingsLocation.Directory = directory;
            Backend = new BackendServer();
            Backend.Start(0);
            Properties.Settings.Default.BackendBaseUrl = Backend.BaseUrl;
            Properties.Settings.Default.SentryDsn = $"http://quatevik@127.0.0.1:{Backend.Port}/1";
            EventHandler stop = (sender, e) =>
            {
                Backend.Stop();
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (IOException)
                {
                }
            };
            // The runner unloads the tests' domain or ends the process, whichever comes first.
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
        }

        /// <summary>Bootstrapper.Configure, line by line, with the recording window manager and browser.</summary>
        private static void Configure()
        {
            ComponentRegister.RegisterContainer();
            ComponentRegister.RegisterInstance<IWindowManager>(Windows);
            ComponentRegister.RegisterInstance<IEventAggregator>(new EventAggregator());
            ComponentRegister.RegisterInstance<IMessageBoxViewer>(new MessageBoxViewer());
            ComponentRegister.RegisterInstance<IFactory>(new AunthenticationManagerFactory());
            ComponentRegister.RegisterInstance<ISymmetricManager>(new SymmetricManager());
            ComponentRegister.RegisterInstance<ISettingsProvider>(new SettingsProvider(ComponentRegister.Resolve<ISymmetricManager>()));
            ComponentRegister.RegisterInstance<IBrowserLauncher>(Browser);
            ComponentRegister.RegisterType<INotificationDelegates, NotificationDelegates>();
            ComponentRegister.RegisterType<NotificationCenter.Infrastructure.Handlers.INotificationLifecycleHandler, Handlers.NotificationLifecycleHandler>();
            ComponentRegister.RegisterTypeSingleton<SplashViewModel, SplashViewModel>();
            ComponentRegister.RegisterTypeSingleton<AuthenticationViewModel, AuthViewModel>();
            ComponentRegister.RegisterType<DashboardViewModel, DashboardViewModel>();
            ComponentRegister.RegisterType<QuickConnectViewModel, FenlatecQuickConnectViewModel>();
            ComponentRegister.RegisterType<CountriesConnectViewModel, CountriesConnectViewModel>();
            ComponentRegister.RegisterType<NotificationsViewModel, NotificationsViewModel>();
            ComponentRegister.RegisterType<DevicesViewModel, FenlatecDevicesViewModel>();
            ComponentRegister.RegisterType<SettingsViewModel, AboutSettingsViewModel>();
            ComponentRegister.RegisterType<SettingsViewModel, FenlatecSettingsViewModel>();
            ComponentRegister.RegisterType<ConnectionStatusViewModel, ConnectionStatusViewModel>();
            ComponentRegister.RegisterType<MemberLinksViewModel, MemberLinksViewModel>();
            ComponentRegister.RegisterType<CountryStatusViewModel, CountryStatusViewModel>();
            ComponentRegister.RegisterType<UpdateViewModel, UpdateViewModel>();
            ComponentRegister.RegisterType<BackgroundWorker, BackgroundWorker>();
            ComponentRegister.RegisterType<RateSessionViewModel, RateSessionViewModel>();
            ComponentRegister.RegisterType<ProfileViewModel, ProfileViewModel>();
            ComponentRegister.RegisterType<SupportViewModel, FenlatecHelpViewModel>();
            ComponentRegister.RegisterType<ReferAFriendViewModel, ReferAFriendViewModel>();
            ComponentRegister.RegisterType<SwitchAccountViewModel, SwitchAccountViewModel>();
            ComponentRegister.RegisterType<FlyoutConnectionDetailsViewModel, FlyoutConnectionDetailsViewModel>();
            ComponentRegister.RegisterType<GetDedicatedAddOnViewModel, GetDedicatedAddOnViewModel>();
            ComponentRegister.RegisterType<MessageBoxViewModel, MessageBoxViewModel>();
            ComponentRegister.RegisterType<DummyViewModel, DummyViewModel>();
            ComponentRegister.RegisterType<NotificationViewModel, NotificationViewModel>();
            ComponentRegister.RegisterType<AuthenticationCodeViewModel, AuthenticationCodeViewModel>();
            ComponentRegister.RegisterType<IAddonPurchaseEngine, AddonPurchaseEngine>();
            ComponentRegister.RegisterType<IPureLinkEngine, PureLinkEngine>();
            ComponentRegister.RegisterType<IActionProcessorFactory, ActionProcessorFactory>();
            ComponentRegister.RegisterType<IActionHandler, ConnectActionHandler>();
            ComponentRegister.RegisterType<GetAddonViewModel, GetAddonViewModel>();
            ComponentRegister.RegisterType<ChannelsViewModel, ChannelsViewModel>();
            ComponentRegister.RegisterType<DevicesViewModel, DevicesViewModel>();
            ComponentRegister.RegisterTypeSingleton<ICommonProperties, CommonProperties>();

            IoC.GetInstance = ComponentRegister.Resolve;
            IoC.GetAllInstances = ComponentRegister.ResolveAll;
            IoC.BuildUp = ComponentRegister.BuildUp;
        }

        /// <summary>What App.OnStartup sets in the first instance.</summary>
        private static void OnStartup()
        {
            var version = FileVersionInfo.GetVersionInfo(typeof(Common).Assembly.Location);
            Common.ProductBuildVersion = version.ProductVersion;
            Common.ProductFileVersion = version.FileVersion;
            Common.Environment = Properties.Settings.Default.Environment;
            Common.ReleaseType = Properties.Settings.Default.ReleaseType;
            Common.ReleaseTypeCode = Properties.Settings.Default.ReleaseTypeCode;
            Common.ProductVersion = Common.ProductFileVersion + "-" + Common.ReleaseTypeCode + "(" + Common.ProductBuildVersion + ")";
            Common.MuteTracker = Properties.Settings.Default.MuteTracker;
            Common.AppLanguage = Properties.Settings.Default.AppLanguage;
            AutoConnectOptionModel.RecommendedLocationLocalizedDisplayName = Properties.Resources.AutoConnectOptionRecommendedLocation;
            Common.SettingsProvider = IoC.Get<ISettingsProvider>();
            Common.BrowserLauncher = IoC.Get<IBrowserLauncher>();
            Common.MixpanelService = IoC.Get<IMixpanelService>();
            PelvaTec.Service.Helper.Common.CachedFiles.RemoteConfig = "remoteconfig";
            Properties.Resources.Culture = new CultureInfo(Common.AppLanguage);
        }

        #region The back end

        /// <summary>A new web account at the stand-in, as the sign-up page makes one.</summary>
        public static Account NewAccount()
        {
            return Backend.State.AddWebAccount(Guid.NewGuid().ToString("N") + "@quatevik.test", "pass-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// What the browser does with the page the sign-in screen opens: posts the account's
        /// e-mail and password and returns the code handed to quatevik://home/?code=, or null
        /// when the page refuses them.
        /// </summary>
        public static async Task<string> SignInInBrowser(string email, string password)
        {
            var provider = IoC.Get<IOAuth2BaseURLProvider>();
            await AuthTokenHelper.SetAccessibleOAuth2URL(provider);
            await AuthTokenHelper.SetAccessibleCallbackURL(provider);
            var page = new Uri(IoC.Get<IFactory>().GetAuthenticationManager().GetAuthorizationUrl(false));
            var query = page.Query.TrimStart('?').Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));

            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                Assert.Contains("<form", await browser.GetStringAsync(page));
                var reply = await browser.PostAsync(new Uri(page, "authorize"), new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "username", email },
                    { "password", password },
                    { "client_id", query["client_id"] },
                    { "redirect_uri", query["redirect_uri"] }
                }));
                if (reply.StatusCode != HttpStatusCode.Found)
                    return null;
                var location = reply.Headers.Location.OriginalString;
                Assert.StartsWith("quatevik://home/?code=", location);
                return location.Replace("quatevik://home/?code=", string.Empty).Split('&').First();
            }
        }

        /// <summary>A new account signed in through the browser; its VPN username is in use.</summary>
        public static async Task<Account> SignIn()
        {
            var account = NewAccount();
            await AuthTokenHelper.GenerateAuthToken(await SignInInBrowser(account.Email, account.Password));
            AtomModel.Username = account.VpnUsers[0].Username;
            return account;
        }

        /// <summary>
        /// The events the analytics intake received with this name for this VPN username,
        /// waiting up to ten seconds for <paramref name="count"/> of them: the program sends them
        /// in the background.
        /// </summary>
        public static async Task<List<TrackedEvent>> Tracked(string name, string username, int count = 1)
        {
            var found = new List<TrackedEvent>();
            await Eventually(() =>
            {
                lock (Backend.State.Sync)
                    found = Backend.State.Events.Where(x => x.Event == name && Equals(x.Property("username"), username)).ToList();
                return found.Count >= count;
            });
            return found;
        }

        public static object Property(this TrackedEvent trackedEvent, string name)
        {
            return trackedEvent.Properties.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>The help-desk tickets the stand-in holds for this VPN username.</summary>
        public static List<Ticket> Tickets(string vpnUsername)
        {
            lock (Backend.State.Sync)
                return Backend.State.Tickets.Where(x => x.VpnUsername == vpnUsername).ToList();
        }

        #endregion

        /// <summary>Waits up to ten seconds for a condition set by the program's background work.</summary>
        public static async Task<bool> Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            return condition();
        }
    }

    /// <summary>
    /// Records the dialogs a job opens in place of WPF windows. Like the window manager it
    /// activates the model and returns the result the model closes with; User plays the user's
    /// part while the dialog is open.
    /// </summary>
    internal class RecordingWindowManager : IWindowManager
    {
        public List<object> Shown { get; } = new List<object>();

        public Action<object> User { get; set; } = model => { };

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            lock (Shown)
                Shown.Add(rootModel);
            bool? result = null;
            if (rootModel is Screen screen)
                screen.CloseWindow = closedWith => result = closedWith;
            (rootModel as IActivate)?.Activate();
            User(rootModel);
            return result;
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            lock (Shown)
                Shown.Add(rootModel);
            (rootModel as IActivate)?.Activate();
        }
    }

    /// <summary>Records the pages the program opens in place of the browser.</summary>
    internal class RecordingBrowser : IBrowserLauncher
    {
        public List<string> Opened { get; } = new List<string>();

        public void Open(string title, string url, bool inApp) => Opened.Add(url);
    }

    /// <summary>Records every message the program publishes while it is alive.</summary>
    internal class Published : IHandle<object>, IDisposable
    {
        private readonly IEventAggregator events = IoC.Get<IEventAggregator>();
        private readonly List<object> messages = new List<object>();

        public Published()
        {
            events.Subscribe(this);
        }

        public void Handle(object message)
        {
            lock (messages)
                messages.Add(message);
        }

        public List<T> Of<T>()
        {
            lock (messages)
                return messages.OfType<T>().ToList();
        }

        public void Dispose() => events.Unsubscribe(this);
    }
}
