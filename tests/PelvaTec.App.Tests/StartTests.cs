/*
 * Covers the app's start-up paths: the single-instance guard that passes a second launch's
 * arguments to the first, crash and exception reporting to the stub Sentry intake, and app links
 * turned into dashboard requests. The last test reads type names from the assembly's metadata and
 * view names from its compiled WPF resources. It then checks that Caliburn's view lookup maps each
 * listed view model to a view that exists.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Handlers;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Infrastructure.Helper;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>The views the shell shows, second launch, crash reports, app links.</summary>
    public class StartTests
    {
        public StartTests()
        {
            TestApp.Start();
        }

        [Fact]
        public void SecondLaunchHandsItsArgumentsToTheFirst()
        {
            var guid = Guid.NewGuid();
            // Both use the same guid, so the first to be created holds it and the second does not.
            using (var first = new SingleInstance(guid))
            using (var second = new SingleInstance(guid))
            {
                Assert.True(first.IsFirstInstance);
                Assert.False(second.IsFirstInstance);

                ArgumentsReceivedEventArgs received = null;
                // The event is raised on another thread, so the test waits on it for up to ten
                // seconds.
                var done = new ManualResetEventSlim();
                first.ArgumentsReceived += (sender, e) => { received = e; done.Set(); };
                // Listening starts before the second copy sends, otherwise its arguments would
                // have no receiver.
                first.ListenForArgumentsFromSuccessiveInstances();

                // The executable name and several links are passed as they are; Equal checks both
                // their order and their values.
                var args = new[] { "QuateVik.exe", "quatevik://home/?code=abc123&session=1", "quatevik://applinks/connect/de" };
                second.PassArgumentsToFirstInstance(args);

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(args, received.Args);
            }
        }

        [Fact]
        public void LaunchAfterTheFirstCopyClosedIsFirst()
        {
            var guid = Guid.NewGuid();
            var first = new SingleInstance(guid);
            first.ListenForArgumentsFromSuccessiveInstances();
            // Disposing the first copy releases the guid, so a later copy is first again.
            first.Dispose();

            using (var next = new SingleInstance(guid))
                Assert.True(next.IsFirstInstance);
        }

        /// <summary>A handled exception, a crash, and a handled exception after it: all three are reported.</summary>
        [Fact]
        public async Task HandledExceptionReachesSentry()
        {
            // A unique message lets Reported pick this run's events out of everything the shared
            // back end has recorded.
            var message = "report " + Guid.NewGuid();
            IoC.Get<ISentryService>().LoggingException(new InvalidOperationException(message + " before"));
            Assert.True(await Reported(message + " before"));

            // The crash handler's own pattern (App.Application_DispatcherUnhandledException).
            using (Sentry.SentrySdk.Init(options => options.Dsn = Properties.Settings.Default.SentryDsn))
            {
                Sentry.SentrySdk.CaptureException(new InvalidOperationException(message + " crash"));
            }
            Assert.True(await Reported(message + " crash"));

            IoC.Get<ISentryService>().LoggingException(new InvalidOperationException(message + " after"));
            Assert.True(await Reported(message + " after"));
        }

        /// <summary>
        /// Polls the stub back end's recorded Sentry events under its lock, matching both the
        /// exception type and the exact message.
        /// </summary>
        private static Task<bool> Reported(string message)
        {
            return TestApp.Eventually(() =>
            {
                lock (TestApp.Backend.State.Sync)
                    return TestApp.Backend.State.SentryEvents.Any(x => x.Type == "System.InvalidOperationException" && x.Message == message);
            });
        }

        /// <summary>
        /// The shell hands the lowercased link to the engine; the dashboard gets the navigation
        /// and then the connection request.
        /// </summary>
        [Fact]
        public void AppLinkAsksTheDashboardToConnect()
        {
            using (var published = new Published())
            {
                // The path segments give the country "de" and the protocol "wireguard"; the full
                // link is kept in the request.
                IoC.Get<IPureLinkEngine>().Process("quatevik://applinks/connect/de/wireguard/1");

                Assert.Equal(typeof(DashboardViewModel), Assert.Single(published.Of<NavigateToRequest>()).ViewModelType);
                var request = Assert.Single(published.Of<ConnectionRequest>());
                Assert.Equal("de", request.Country);
                Assert.Equal("wireguard", request.Protocol);
                Assert.True(request.IsDeepLinks);
                Assert.True(request.IsIntrusive);
                Assert.Equal("quatevik://applinks/connect/de/wireguard/1", request.Url);

                // A connect action that comes with no parameter list still asks to connect.
                IoC.Get<IActionHandler>().Process(new PureAction(), "quatevik://applinks/connect");
                Assert.Null(published.Of<ConnectionRequest>()[1].Country);
            }
        }

        /// <summary>
        /// Every view model the shell, the dashboard or a dialog shows has a compiled view where
        /// the view lookup looks for it (the XAML is read from the assembly's resources, as WPF
        /// cannot load here).
        /// </summary>
        [Fact]
        public void EveryShownViewModelHasTheViewTheLookupFinds()
        {
            var assembly = typeof(Common).Assembly;
            string[] types;
            // The names are read from the metadata: Mono cannot load the classes that derive
            // from WPF types.
            using (var image = new PEReader(File.OpenRead(assembly.Location)))
            {
                var metadata = image.GetMetadataReader();
                // Nested types have an empty namespace and come out as ".Name", which the EndsWith
                // match below still finds.
                types = metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
                    .Select(x => metadata.GetString(x.Namespace) + "." + metadata.GetString(x.Name)).ToArray();
            }
            string[] views;
            // WPF's compiled resources, keyed by lowercased view paths ending in ".baml".
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("QuateVik.g.resources")))
            {
                views = reader.Cast<DictionaryEntry>().Select(x => (string)x.Key).ToArray();
            }
            var shown = new[] { "ShellViewModel", "DashboardViewModel", "AuthViewModel", "FenlatecQuickConnectViewModel", "FenlatecSettingsViewModel", "AboutSettingsViewModel", "FenlatecHelpViewModel", "FenlatecDevicesViewModel", "ProfileViewModel", "SwitchAccountViewModel", "MessageBoxViewModel", "RateSessionViewModel", "GetAddonViewModel", "SplitAppsListViewModel", "SpecificLocationViewModel", "FlyoutConnectionDetailsViewModel", "CitiesConnectViewModel", "NotificationsViewModel", "ChannelsViewModel", "DummyViewModel", "ReferAFriendViewModel", "MemberLinksViewModel", "PasswordManagerAddOnViewModel", "GetDedicatedAddOnViewModel", "AuthenticationCodeViewModel", "SplashViewModel", "CountriesConnectViewModel", "CountryStatusViewModel", "ConnectionStatusViewModel" };
            foreach (var name in shown)
            {
                // Single also checks that exactly one type has that simple name.
                var model = types.Single(x => x.EndsWith("." + name));
                var view = ViewLocator.LocateTypeNameForModelName(model);
                // A located name ending ".Views.DashboardView" becomes "views/dashboardview.baml",
                // matching the form of the resource keys.
                var file = view.Substring(view.IndexOf(".Views.") + 1).Replace('.', '/').ToLowerInvariant() + ".baml";
                // Views compiled from the notification-centre controls carry an extra folder
                // prefix, which is stripped before comparing.
                Assert.Contains(file, views.Select(x => x.Replace("notificationcenter/controls/", "")));
            }
        }
    }
}
