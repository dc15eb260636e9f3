/*
 * Exercises the static helpers on Common, AtomModel and the Extension class, plus two screens that
 * read and write the user settings. Each test sets the static fields it relies on, calls a helper
 * or screen, and checks the results and any messages captured by Published. All of this state
 * lives in statics, so a value set in one step carries into the next step of the same test.
 * Several tests depend on that order, such as the premium gate and the stored login, where later
 * asserts only hold because of what earlier steps left behind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>The shared rules the jobs rest on: links, stored settings, recents, gates.</summary>
    public class CommonTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestApp.Start runs before each one.
        /// </summary>
        public CommonTests()
        {
            TestApp.Start();
        }

        [Fact]
        public void GenerateLinkFillsTheAccountPlaceholders()
        {
            Common.SelectedVpnUsername = new VpnUsername { username = "vpn user" };
            AtomModel.UUID = "u-1";
            AtomModel.UserToken = "t&2";
            Common.UserEmail = "a@b.example";

            // Each placeholder becomes its own escaped query parameter: "vpn user" turns into
            // vpn%20user and "t&2" into t%262, so the ampersand inside the token cannot split the
            // query.
            Assert.Equal("https://m.example/applinks/home?username=vpn%20user&uuid=u-1&token=t%262",
                Common.GenerateLink("https://m.example/applinks/home?_username__uuid__token_"));
            // When the placeholders follow an existing parameter, redirect_to=billing keeps its
            // value and the first filled placeholder joins with an ampersand instead of a second
            // question mark.
            Assert.Equal("https://m.example/autologin?redirect_to=billing&username=vpn%20user&uuid=u-1&token=t%262",
                Common.GenerateLink("https://m.example/autologin?redirect_to=billing_username__uuid__token_"));
            // The e-mail placeholder is escaped the same way, with @ becoming %40.
            Assert.Equal("https://p.example/pwm?email=a%40b.example", Common.GenerateLink("https://p.example/pwm?email=_user_email_"));

            Common.SelectedVpnUsername = null;
            AtomModel.UUID = null;
            AtomModel.UserToken = null;
            // With username, UUID and token all null, the whole placeholder run is dropped along
            // with the question mark, leaving the bare path.
            Assert.Equal("https://m.example/applinks/home", Common.GenerateLink("https://m.example/applinks/home?_username__uuid__token_"));
        }

        [Fact]
        public async Task SettingsAndLoginAreSavedAndReadBack()
        {
            Common.SelectedVpnUsername = new VpnUsername { username = "first" };
            Common.loginReply = new ProfileReply { body = new ProfileReply_body { Email = "a@b.example", Secret = "s1" } };
            Common.UserSettings = new UserSettingsModel { ShowAlerts = false, IsIksEnable = true };
            // Saves under the selected VPN username "first", including the login reply whose
            // secret s1 is checked after the read.
            await Common.SaveSettings();

            // Wipes the in-memory settings and login type, so the asserts below can only pass if
            // ReadUserLoginDetail restored them from storage.
            Common.UserSettings = new UserSettingsModel();
            Common.LoginType = LoginType.Guest;
            Assert.True(await Common.ReadUserLoginDetail(shouldCheckUserPresence: false));
            Assert.False(Common.UserSettings.ShowAlerts);
            Assert.True(AtomModel.IsIksEnable);
            // The test expects the restored login type to be FusionAuth, although Guest was set
            // just before the read.
            Assert.Equal(LoginType.FusionAuth, Common.LoginType);
            Assert.Equal("s1", Common.UserSettings.loginReply.body.Secret);

            // Another VPN username never starts with the first one's stored secret.
            Common.SetDefaultUserValues(new VpnUsername { username = "second" });
            Assert.Null(Common.UserSettings.loginReply);

            await Common.ReadUserLoginDetail(false);
            // Once the stored reply for "first" is removed, reads report false whether or not the
            // user-presence check runs.
            await Common.RemoveLoginResponse("first");
            Assert.False(await Common.ReadUserLoginDetail(shouldCheckUserPresence: false));
            Assert.False(await Common.ReadUserLoginDetail(shouldCheckUserPresence: true));
        }

        /// <summary>The split tunnelling list keeps the ticked programs in the settings.</summary>
        [Fact]
        public void SplitTunnellingListSavesTheTickedPrograms()
        {
            Common.UserSettings.SelectedApps = new List<ApplicationListModel>
            {
                new ApplicationListModel { Name = "Browser", Path = "/opt/browser/browser.exe" },
                new ApplicationListModel { Name = "Mail", Path = "/opt/mail/mail.exe" }
            };
            // Published collects the messages sent while it is open, so only the Done below can
            // add an OnSelectSpecificApplication.
            using (var published = new Published())
            {
                var list = IoC.Get<SplitAppsListViewModel>();
                list.Activate();
                // The screen opens with the programs already held in SelectedApps ticked.
                Assert.Equal(new[] { "Browser", "Mail" }, list.Applications.Where(x => x.IsSelected).Select(x => x.Name));
                list.Applications.Single(x => x.Name == "Mail").IsSelected = false;
                list.Done();

                Assert.Equal(new[] { "Browser" }, Assert.Single(published.Of<OnSelectSpecificApplication>()).Applications.Select(x => x.Name));
            }
            // Clearing UserSettings and calling LoadUserSettings shows that Done persisted the
            // choice: only the Browser path comes back, into AtomModel.SelectedAppsForSplit.
            Common.UserSettings = new UserSettingsModel();
            Common.LoadUserSettings();
            Assert.Equal(new[] { "/opt/browser/browser.exe" }, AtomModel.SelectedAppsForSplit.Select(x => x.Path));
        }

        /// <summary>The auto-connect location search shows the countries and cities that match.</summary>
        [Fact]
        public void AutoConnectLocationSearchShowsTheMatches()
        {
            AtomModel.Countries = new List<CountryModel> { new CountryModel { Name = "Germany" }, new CountryModel { Name = "Japan" } };
            AtomModel.Cities = new List<CityModel> { new CityModel { Name = "Berlin" }, new CityModel { Name = "Tokyo" } };
            // Built by its constructor: under Mono the container cannot build the settings and
            // locations screens it is handed, which it only keeps.
            var picker = new SpecificLocationViewModel(IoC.Get<IEventAggregator>(), null, null, IoC.Get<IAtomService>(), IoC.Get<ISentryService>(), IoC.Get<IMixpanelService>(), IoC.Get<IDialerToServerService>());
            picker.ViewLoaded();

            // The filter matches substrings: "er" keeps Germany and Berlin and drops Japan and
            // Tokyo.
            picker.Filter = "er";
            Assert.Equal(new[] { "Germany" }, picker.Countries.Select(x => x.Name));
            Assert.Equal(new[] { "Berlin" }, picker.Cities.Select(x => x.Name));
        }

        [Fact]
        public void RecentLocationsKeepTheNewestThreeWithoutDuplicates()
        {
            AtomModel.Countries = new List<CountryModel> { new CountryModel { Name = "Norway", CountrySlug = "NO" } };
            AtomModel.LocationsRecent = new List<LocationModel>();
            // The list evolves as Norway; then Chile, Norway; then Peru, Chile, Norway; then
            // Kenya, Peru, Chile, with Norway pushed out; then "norway" returns Norway to the
            // front and drops Chile, giving Norway, Kenya, Peru.
            foreach (var name in new[] { "Norway", "Chile", "Peru", "Kenya", "norway" })
            {
                Common.AddRecentCountryToList(name, "", false, false);
            }
            Assert.Equal(new[] { "Norway", "Kenya", "Peru" }, AtomModel.LocationsRecent.Select(x => x.Name));
            // The re-added entry carries slug NO, the slug of the Norway entry in
            // AtomModel.Countries.
            Assert.Equal("NO", AtomModel.LocationsRecent[0].CountrySlug);
        }

        [Fact]
        public void ConnectionOverConnectionRules()
        {
            var analytics = IoC.Get<IMixpanelService>();
            var sentry = IoC.Get<ISentryService>();
            // Nothing is connected yet, so this request starts a connection.
            Assert.True(Common.ShouldStartCOC("Norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, analytics, sentry));

            AtomModel.IsConnected = true;
            AtomModel.connectingFrom = ConnectingFrom.Country;
            ConnectionStatus.City = string.Empty;
            ConnectionStatus.Country = "Norway";
            // While connected to Norway with no city set, a request for the same country in a
            // different case is refused.
            Assert.False(Common.ShouldStartCOC("norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, analytics, sentry));
            // The trailing true argument lets the same location through again.
            Assert.True(Common.ShouldStartCOC("Norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, analytics, sentry, true));
            // A different country is let through while connected.
            Assert.True(Common.ShouldStartCOC("Chile", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, analytics, sentry));

            // With split tunnelling on the user is told to disconnect first (a WPF box here).
            AtomModel.IsSplitEnable = true;
            Assert.False(Common.ShouldStartCOC("Chile", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, analytics, sentry));
        }

        [Fact]
        public void PremiumGateOpensOnlyForPaidAccounts()
        {
            using (var published = new Published())
            {
                // ValidatePremium(false) passes without checking the account and without
                // publishing.
                Assert.True(Common.ValidatePremium(false));
                // With the login reply as it stands at this point, the gate refuses and asks for
                // the subscribe screen.
                Assert.False(Common.ValidatePremium(true));
                Common.loginReply = new ProfileReply { body = new ProfileReply_body { IsFreemium = true } };
                Assert.False(Common.ValidatePremium(true));
                // Each refusal published one OnShowSubscribePremium with the screen flag set, two
                // in total.
                Assert.Equal(new[] { true, true }, published.Of<OnShowSubscribePremium>().Select(x => x.ShowSubscribePremiumScreen));

                Common.loginReply.body.IsFreemium = false;
                Assert.True(Common.ValidatePremium(true));
                // A paid account passes and publishes nothing, so the count stays at two.
                Assert.Equal(2, published.Of<OnShowSubscribePremium>().Count);
            }
        }

        /// <summary>
        /// Only the password manager add-on subscribes; the profile's PasswordManager flag is the offer.
        /// </summary>
        [Fact]
        public void PasswordManagerIsSubscribedThroughItsAddOnOnly()
        {
            Common.loginReply = new ProfileReply { body = new ProfileReply_body { PasswordManager = true } };
            // SetDefaultUserValues(null) recomputes IsPwmSubscribed from the login reply; the
            // PasswordManager flag alone leaves it false.
            Common.SetDefaultUserValues(null);
            Assert.False(Common.IsPwmSubscribed);

            // An active add-on with slug purekeep is what turns the subscription on.
            Common.loginReply.body.ActiveAddons = new List<ActiveAddon> { new ActiveAddon { Slug = "purekeep" } };
            Common.SetDefaultUserValues(null);
            Assert.True(Common.IsPwmSubscribed);
        }

        [Fact]
        public void ErrorBannerForKnownAndUnknownCodes()
        {
            // A known code comes back with its own action and the same code.
            var location = Common.GetGeneralError(5010);
            Assert.Equal("NavigateLocation", location.Action);
            Assert.Equal(5010, location.Code);

            // An unknown code falls back to no action, a message ending in a colon and no link.
            var unknown = Common.GetGeneralError(777);
            Assert.Equal(Action.None.ToString(), unknown.Action);
            Assert.EndsWith(":", unknown.Message.Trim());
            Assert.True(string.IsNullOrEmpty(unknown.Url));
        }

        /// <summary>
        /// A favourite saved under the Tor and quantum-resistant filters matches the active
        /// filters whether they came from the filter toggles or from the restored settings, and
        /// only when the same set is active.
        /// </summary>
        [Fact]
        public void FavouriteMatchesActiveFiltersInAnySpelling()
        {
            var favourite = new LocationModel { AddedWithTorFilter = true, AddedWithQRFilter = true, AddedWithP2pFilter = false };
            // IsAddedWithFilters is private and static, so it is reached through reflection and
            // invoked with a null target.
            var isAddedWithFilters = typeof(Extension.Extension).GetMethod("IsAddedWithFilters", BindingFlags.NonPublic | BindingFlags.Static);
            bool Matches(params LocationFilter[] active) => (bool)isAddedWithFilters.Invoke(null, new object[] { favourite, active.ToList() });

            // Both spellings of the Tor and quantum-resistant filters match the favourite, in
            // either order.
            Assert.True(Matches(LocationFilter._TORServer, LocationFilter._QRServer));
            Assert.True(Matches(LocationFilter.QUANTUM, LocationFilter.TOR));
            // Tor alone is not the saved set, and adding P2P goes beyond it, so both fail.
            Assert.False(Matches(LocationFilter.TorServers));
            Assert.False(Matches(LocationFilter._TORServer, LocationFilter._QRServer, LocationFilter._P2PServer));
        }

        /// <summary>
        /// Has an internal setter and a protected setter, so the copy below can show that both are
        /// written.
        /// </summary>
        private class Shown
        {
            public string Name { get; internal set; }

            public int Pings { get; protected set; }
        }

        /// <summary>A copy fills the destination's internal and protected setters too.</summary>
        [Fact]
        public void CopyPropertiesFillsSettersThatAreNotPrivate()
        {
            var shown = new Shown();
            // The anonymous source's Name and Pings land on the destination properties of the same
            // names.
            new { Name = "Berlin", Pings = 3 }.CopyProperties(shown);

            Assert.Equal("Berlin", shown.Name);
            Assert.Equal(3, shown.Pings);
        }
    }
}
