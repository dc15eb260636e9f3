/*
 * Drives IAtomService from the container through dialing, cancelling and disconnecting, and
 * records every StatusChanged event into a list that the asserts read as a sequence. Each
 * connecting test calls StartVpn first: it registers events, initialises the SDK, subscribes the
 * recorder and sets the credentials. Dispose disconnects and unsubscribes so that a connection or
 * handler from one test does not reach the next. The remaining tests read the static
 * ConnectionStatus and AtomModel values, the locations screen or the connection details flyout,
 * after changing back-end state under its Sync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;
using Stubs.Backend;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// Connecting through IAtomService as the container gives it, on the VPN SDK stand-in, and the
    /// connection details flyout.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// Holds each status raised after StartVpn subscribes, in order; OnStatus and LastStatus
        /// share its lock because QuickConnect is not awaited and its statuses may be added while a
        /// test polls.
        /// </summary>
        private readonly List<StatusModel> statuses = new List<StatusModel>();
        private readonly IAtomService service;

        public ConnectionTests()
        {
            TestApp.Start();
            service = IoC.Get<IAtomService>();
        }

        public void Dispose()
        {
            // Disconnecting before removing the handler leaves the service idle even if a test
            // ends connected; the resulting Disconnected status still lands in this instance's
            // list.
            service.Disconnect(true);
            // Without this, a finished test's handler would keep adding to its list whenever the
            // same service serves a later test.
            service.StatusChanged -= OnStatus;
        }

        private void OnStatus(StatusModel status)
        {
            lock (statuses)
                statuses.Add(status);
        }

        private StatusModel LastStatus
        {
            // Throws if no status has been recorded yet, so it is read only after a dial has
            // reported.
            get { lock (statuses) return statuses.Last(); }
        }

        /// <summary>
        /// The VPN SDK started afresh and given the VPN account, as the sign-in does; the states
        /// are recorded from then on.
        /// </summary>
        private async Task StartVpn(string vpnUsername, string vpnPassword)
        {
            service.RegisterEvents();
            await service.Initialize("test-secret", "test-namespace");
            // The recorder subscribes after Initialize, so states raised while starting are not in
            // the list and the sequences checked below begin at Connecting.
            service.StatusChanged += OnStatus;
            // These two settings are cleared so that values left by other tests do not shape the
            // dial.
            AtomModel.IsIksEnable = false;
            AtomModel.IsEnableNetworkAnalysis = false;
            AtomModel.Username = vpnUsername;
            AtomModel.Password = vpnPassword;
            // SetCredentials comes last, after AtomModel holds the username and password passed
            // in.
            service.SetCredentials();
        }

        private Task ConnectCountry(string country, string protocol, bool useFallback)
        {
            // Passes the country, protocol and fallback choice with the selected-location origin,
            // and null or false for every other option.
            return service.ConnectCountry(country, protocol, useFallback, ConnectingFrom.SelectedLocation, null, false, false, false, null, null, null, null, null);
        }

        [Fact]
        public async Task CountryConnectReachesConnectedAndDisconnects()
        {
            await StartVpn("vpnuser", "vpnpass");
            var sessions = new List<AfterConnectionModel>();
            // DisconnectedOccured hands over a session summary on disconnect; the finally removes
            // the handler.
            service.DisconnectedOccured += sessions.Add;
            try
            {
                await ConnectCountry("de", "WireGuard", false);

                // A plain dial records exactly two states: Connecting, then Connected.
                Assert.Equal(new[] { CurrentStatus.Connecting, CurrentStatus.Connected }, statuses.Select(s => s.CurrentStatus).ToArray());
                Assert.Equal("Germany", LastStatus.Country);
                Assert.True(AtomModel.IsConnected);
                // Frankfurt is the German server with the lowest ping that offers WireGuard.
                Assert.Equal("fra.de.vpn.test", AtomModel.ServerAddress);
                // The dialed protocol is stored in lower case, although WireGuard was requested.
                Assert.Equal("wireguard", AtomModel.DialedProtocolForConnectionDetails);

                service.Disconnect(true);

                Assert.Equal(CurrentStatus.Disconnected, LastStatus.CurrentStatus);
                Assert.False(LastStatus.ErrorOccured);
                Assert.True(AtomModel.IsDisconnected);
                // Exactly one session summary arrives, naming the country that was connected.
                Assert.Equal("Germany", Assert.Single(sessions).CountryName);
            }
            finally
            {
                service.DisconnectedOccured -= sessions.Add;
            }
        }

        /// <summary>With split tunnelling on, the dial hands the chosen programs to the SDK's tunnel.</summary>
        [Fact]
        public async Task SplitTunnellingAppsReachTheTunnel()
        {
            await StartVpn("vpnuser", "vpnpass");
            AtomModel.IsSplitEnable = true;
            AtomModel.SelectedAppsForSplit = new List<ApplicationListModel> { new ApplicationListModel { Name = "Mail", Path = "/opt/mail/mail.exe" } };

            await ConnectCountry("de", "WireGuard", false);

            // The SDK object sits in the private _vpnManager field, which is read by reflection to
            // see what the dial handed it.
            var sdk = (VpnSdk.VpnManager)service.GetType().GetField("_vpnManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // Only the program's path goes through, as AppsOutsideTunnel.
            Assert.Equal(new[] { "/opt/mail/mail.exe" }, sdk.AppsOutsideTunnel);
        }

        [Fact]
        public async Task CancelWhileDialingRaisesNoConnected()
        {
            await StartVpn("vpnuser", "vpnpass");

            // Not awaited, so the cancel below runs while the dial is still in progress.
            var dialing = ConnectCountry("de", "Automatic", true);
            // Into the dial's 400 ms.
            await Task.Delay(200);
            service.Cancel();
            // Awaiting the cancelled dial lets its last status arrive before the list is checked.
            await dialing;

            // A cancel yields Disconnected straight after Connecting, with no Connected in
            // between.
            Assert.Equal(new[] { CurrentStatus.Connecting, CurrentStatus.Disconnected }, statuses.Select(s => s.CurrentStatus).ToArray());
            Assert.False(AtomModel.IsConnected);
        }

        /// <summary>
        /// What the locations screen writes (opened while connected, or connecting a channel)
        /// shows the connection on every screen.
        /// </summary>
        [Fact]
        public void LocationsScreenValuesShowTheConnection()
        {
            // Both the main-connect value and the channel value count as connected for
            // ShowConnection.
            foreach (var connectedTo in new[] { ConnectedTo.CONNECTMAIN, ConnectedTo.Channel })
            {
                ConnectionStatus.ConnectedTo = connectedTo;
                Assert.True(ConnectionStatus.ShowConnection);
            }
            // ConnectionStatus is static, so it is set back to None for the tests that follow.
            ConnectionStatus.ConnectedTo = ConnectedTo.None;
        }

        [Fact]
        public async Task ConnectedTimeTicksIntoDuration()
        {
            // Starting from zero, one tick of the timer should show one second in hh:mm:ss form.
            ConnectionStatus.ConnectedSeconds = 0;
            ConnectionStatus.DurationTimer.Start();
            try
            {
                Assert.True(await TestApp.Eventually(() => ConnectionStatus.Duration == "00:00:01"));
            }
            finally
            {
                // The timer is static and is stopped even when the wait fails.
                ConnectionStatus.DurationTimer.Stop();
            }
        }

        [Fact]
        public async Task QuickConnectTakesTheFastestServer()
        {
            await StartVpn("vpnuser", "vpnpass");

            // QuickConnect is not awaited, hence the polling below.
            service.QuickConnect("Automatic", false);

            // The connected state is set on AtomModel just before the status is raised.
            Assert.True(await TestApp.Eventually(() => { lock (statuses) return statuses.LastOrDefault()?.CurrentStatus == CurrentStatus.Connected; }));
            Assert.True(AtomModel.IsConnected);
            // Amsterdam has the lowest ping of the catalogue.
            Assert.Equal("Netherlands", LastStatus.Country);
        }

        [Fact]
        public async Task LocationsFollowTheProtocol()
        {
            await StartVpn("vpnuser", "vpnpass");

            // An empty protocol lists every location; a protocol name lists only the locations
            // that offer it.
            var all = await service.GetCountriesWithPingByProtocol(string.Empty);
            var wireGuard = await service.GetCountriesWithPingByProtocol("wireguard");

            Assert.Contains(all, c => c.CountrySlug == "sg");
            Assert.DoesNotContain(wireGuard, c => c.CountrySlug == "sg");
            Assert.Equal("Amsterdam", (await service.GetFastestLocationByProtocol("wireguard")).City.Name);
        }

        [Fact]
        public async Task UnknownLocationEndsInError()
        {
            await StartVpn("vpnuser", "vpnpass");

            // A city the catalogue does not hold still fails with fallback on.
            await service.ConnectCity("Atlantis", "Automatic", true);

            // The dial goes from Connecting to Disconnected, with the error flag and code 5010 set
            // on the last status.
            Assert.Equal(new[] { CurrentStatus.Connecting, CurrentStatus.Disconnected }, statuses.Select(s => s.CurrentStatus).ToArray());
            Assert.True(LastStatus.ErrorOccured);
            Assert.Equal("5010", LastStatus.ErrorCode);
            Assert.True(AtomModel.IsDisconnected);
        }

        [Fact]
        public async Task RefusedCredentialsEndInError()
        {
            // An empty password is what makes this dial be refused.
            await StartVpn("vpnuser", "");

            await ConnectCountry("us", "Automatic", true);

            Assert.True(LastStatus.ErrorOccured);
            Assert.Equal("5001", LastStatus.ErrorCode);
            Assert.False(AtomModel.IsConnected);
        }

        [Fact]
        public async Task ProtocolMissingAtLocationNeedsFallback()
        {
            await StartVpn("vpnuser", "vpnpass");

            // Singapore's server does not offer WireGuard.
            await ConnectCountry("sg", "WireGuard", false);
            // Without fallback, the missing protocol ends the dial with 5011.
            Assert.Equal("5011", LastStatus.ErrorCode);

            // With fallback, the same request connects, over ikev2 instead.
            await ConnectCountry("sg", "WireGuard", true);
            Assert.Equal(CurrentStatus.Connected, LastStatus.CurrentStatus);
            Assert.Equal("ikev2", AtomModel.DialedProtocolForConnectionDetails);
        }

        [Fact]
        public async Task ChannelConnectDialsTheChannelsCountry()
        {
            await StartVpn("vpnuser", "vpnpass");

            // The Channel origin passed in is recorded on AtomModel as ChannelDialer after the
            // dial.
            await service.ConnectChannel("BritView", "Automatic", true, ConnectingFrom.Channel);

            Assert.Equal(CurrentStatus.Connected, LastStatus.CurrentStatus);
            // The status shows the channel; the server is in the channel's country.
            Assert.Equal("BritView", LastStatus.Country);
            Assert.EndsWith(".gb.vpn.test", AtomModel.ServerAddress);
            Assert.Equal(ConnectingFrom.ChannelDialer, AtomModel.connectingFrom);
        }

        /// <summary>
        /// The locations screen loads the countries when none are cached yet, and a search
        /// under the favourites filter keeps the favourite cities only.
        /// </summary>
        [Fact]
        public async Task LocationsScreenLoadsAndSearchesTheFavourites()
        {
            await StartVpn("vpnuser", "vpnpass");
            // Null countries make ViewLoaded fetch them from the service rather than reuse a
            // cached list.
            AtomModel.Countries = null;
            AtomModel.LocationsRecent = new List<LocationModel>();
            // Built by its constructor: under Mono the container cannot read its members that
            // name WPF types.
            var locations = new CountriesConnectViewModel(service, IoC.Get<ISentryService>(), IoC.Get<IEventAggregator>(), IoC.Get<IMixpanelService>(), IoC.Get<ILogger>());

            await locations.ViewLoaded();
            Assert.Contains(locations.Countries, c => c.Name == "Germany");

            // Only Berlin is marked favourite, so under the favourites filter the "er" search
            // keeps it alone.
            AtomModel.Cities.Single(c => c.Name == "Berlin").IsFavorite = true;
            AtomModel.locationFilters = new List<LocationFilter> { LocationFilter.Favourites };
            locations.Filter = "er";
            Assert.Equal(new[] { "Berlin" }, locations.Cities.Select(c => c.Name));
            // locationFilters is static and is cleared for later tests.
            AtomModel.locationFilters = null;
        }

        /// <summary>
        /// The free plan's locks, from the back end's free list, stay on every list the service
        /// hands out later (as the Locations screen reloads them) and go on a paid plan.
        /// </summary>
        [Fact]
        public async Task FreePlanLocksHoldOnReloadedLists()
        {
            await TestApp.SignIn();
            await StartVpn("vpnuser", "vpnpass");
            // The free country list comes from the back end for the signed-in account and is set
            // on the service before any list is fetched.
            service.FreemiumCountries = (await IoC.Get<IDialerToServerService>().GetFreemiumCountries()).body.countries;
            try
            {
                var countries = await service.GetCountriesWithPingByProtocol(string.Empty);
                var cities = await service.GetCitiesByProtocol(string.Empty);
                // Japan, outside the free list, is locked, and so is its city Tokyo; Germany and
                // Berlin stay open.
                Assert.True(countries.Single(c => c.ISOCode == "JP").IsLocked);
                Assert.True(cities.Single(c => c.Name == "Tokyo").IsLocked);
                Assert.False(countries.Single(c => c.ISOCode == "DE").IsLocked);
                Assert.False(cities.Single(c => c.Name == "Berlin").IsLocked);
                Assert.True(countries.Single(c => c.ISOCode == "US").IsRecommendedForFreemium);
                // Every channel is locked on the free plan.
                Assert.All(await service.GetChannelsByProtocol(string.Empty), c => Assert.True(c.IsLocked));

                service.FreemiumCountries = null;
                // With FreemiumCountries cleared, MarkFreemium unlocks the lists already handed
                // out, changing them in place.
                service.MarkFreemium(countries, cities, null);
                Assert.DoesNotContain(countries, c => c.IsLocked);
                Assert.DoesNotContain(cities, c => c.IsLocked);
            }
            finally
            {
                // The free list is cleared even when an assert fails, so later tests see a paid
                // plan.
                service.FreemiumCountries = null;
            }
        }

        /// <summary>
        /// The back end gives the dedicated IP only with its add-on; its host is then dialed.
        /// </summary>
        [Fact]
        public async Task DedicatedIpIsDialedByItsHost()
        {
            var account = await TestApp.SignIn();
            var dialer = IoC.Get<IDialerToServerService>();
            // Back-end state is changed under its Sync lock, as everywhere in these tests.
            lock (TestApp.Backend.State.Sync)
                account.DedicatedIp = new DedicatedIp { Ip = "127.0.0.1", Host = "localhost", CountryIso = "DE" };
            var refused = await dialer.GetDedicatedIpInfo();
            // Without the add-on the back end answers with code 1084 and no detail, even though
            // the account has a dedicated IP.
            Assert.Equal(1084, refused.header.response_code);
            Assert.Null(refused.body.dedicated_ip_detail);

            lock (TestApp.Backend.State.Sync)
                account.Addons.Add(new Addon { Slug = "dedicated_ip", Title = "Dedicated IP", Expiry = DateTime.UtcNow.AddDays(30) });
            // Kept on AtomModel; the host to dial is read from it below.
            AtomModel.dedicatedIP = await dialer.GetDedicatedIpInfo();
            await StartVpn(account.VpnUsers[0].Username, account.VpnUsers[0].Password);
            await service.ConnectDedicatedIP(AtomModel.dedicatedIP.body.dedicated_ip_detail.host, "Automatic");

            // The test expects Connected in Germany, matching the record's CountryIso of DE.
            Assert.Equal(CurrentStatus.Connected, LastStatus.CurrentStatus);
            Assert.Equal("Germany", LastStatus.Country);
        }

        /// <summary>
        /// On Connected the flyout's ports button offers the add-on, or shows its ports once the
        /// account has it.
        /// </summary>
        [Fact]
        public async Task ConnectionDetailsShowThePortForwarding()
        {
            var account = await TestApp.SignIn();
            var flyout = IoC.Get<FlyoutConnectionDetailsViewModel>();
            await StartVpn(account.VpnUsers[0].Username, account.VpnUsers[0].Password);

            await ConnectCountry("de", "Automatic", true);
            // The flyout updates after Connected, so its state is polled.
            Assert.True(await TestApp.Eventually(() => flyout.IsEnablePortsClickable));
            // Without the add-on, the ports button offers it.
            Assert.Equal("Get port forwarding", flyout.EnabledPortsText);

            lock (TestApp.Backend.State.Sync)
            {
                account.Addons.Add(new Addon { Slug = "port_forwarding", Title = "Port Forwarding", Expiry = DateTime.UtcNow.AddDays(30) });
                account.ForwardedPorts.AddRange(new[] { 8080, 9090 });
            }
            // A second dial refreshes the flyout, which then finds the add-on and the two ports.
            await ConnectCountry("nl", "Automatic", true);
            Assert.True(await TestApp.Eventually(() => flyout.PortForwardingDetailsStatus == PortForwardingDetailsStatus.Available));
            // Ports are listed in the order added, joined by a comma and a space.
            Assert.Equal("Enabled ports: 8080, 9090", flyout.EnabledPortsText);
        }

        /// <summary>
        /// The flyout shows the whole speed test as the shell relays it, falls back to the
        /// placeholders on an error, and its protocol link asks for the protocol settings.
        /// </summary>
        [Fact]
        public void ConnectionDetailsShowTheSpeedTest()
        {
            var events = IoC.Get<IEventAggregator>();
            var flyout = IoC.Get<FlyoutConnectionDetailsViewModel>();
            // The speed-test result arrives as a message; the asserts follow the publish directly,
            // so the flyout has handled it by the time the call returns.
            events.PublishOnUIThread(new OnSpeedMeasurementResponse
            {
                speedMeasurementType = SpeedMeasurementType.wholeSpeedTest,
                speedMeasurementData = new SpeedMeasurement { DownloadSpeedMbs = "45.3", UploadSpeedMbs = "12.1" }
            });
            // Values are shown with a " Mb/s" suffix, and the loader is hidden once the whole test
            // is in.
            Assert.Equal("45.3 Mb/s", flyout.DownloadSpeedInMBs);
            Assert.Equal("12.1 Mb/s", flyout.UploadSpeedInMBs);
            Assert.False(flyout.IsDisplaySpeedMeasurmentLoader);

            // An error result replaces the figures with the placeholder text.
            events.PublishOnUIThread(new OnSpeedMeasurementResponse { speedMeasurementType = SpeedMeasurementType.wholeSpeedTest, IsErrorOccuredDuringSpeedMeasurement = true });
            Assert.Equal("--.-- Mb/s", flyout.DownloadSpeedInMBs);

            using (var published = new Published())
            {
                // The protocol link publishes an OnLoginAttemptMessage that asks for the protocol
                // settings.
                flyout.RedirectToProtocol();
                Assert.True(Assert.Single(published.Of<OnLoginAttemptMessage>()).ShowProtocol);
            }
        }
    }
}
