using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// The VPN connection through IAtomService as the container gives it, on the SDK stand-in.
    /// </summary>
    public class AtomServiceTests
    {
        private readonly List<StatusModel> _statuses = new List<StatusModel>();

        private async Task<IAtomService> StartAsync(string vpnUsername, string vpnPassword)
        {
            ComponentRegister.RegisterContainer();
            var service = ComponentRegister.Resolve<IAtomService>();
            service.StatusChanged += status => { lock (_statuses) _statuses.Add(status); };
            service.RegisterEvents();
            await service.Initialize("test-secret", "test-namespace");
            AtomModel.IsIksEnable = false;
            AtomModel.IsEnableNetworkAnalysis = false;
            AtomModel.Username = vpnUsername;
            AtomModel.Password = vpnPassword;
            service.SetCredentials();
            return service;
        }

        private StatusModel LastStatus
        {
            get { lock (_statuses) return _statuses.Last(); }
        }

        [Fact]
        public async Task CountryConnectReachesConnectedAndDisconnects()
        {
            var service = await StartAsync("vpnuser", "vpnpass");
            var sessions = new List<AfterConnectionModel>();
            service.DisconnectedOccured += sessions.Add;

            await service.ConnectCountry("de", "WireGuard", false, ConnectingFrom.SelectedLocation, null, false, false, false, null, null, null, null, null);

            Assert.Equal(new[] { CurrentStatus.Connecting, CurrentStatus.Connected }, _statuses.Select(s => s.CurrentStatus).ToArray());
            Assert.Equal("Germany", LastStatus.Country);
            Assert.False(string.IsNullOrEmpty(LastStatus.Ip));
            Assert.True(AtomModel.IsConnected);
            // Frankfurt is the German server with the lowest ping that offers WireGuard.
            Assert.Equal("fra.de.vpn.test", AtomModel.ServerAddress);
            Assert.Equal("wireguard", AtomModel.DialedProtocolForConnectionDetails);

            service.Disconnect(true);

            Assert.Equal(CurrentStatus.Disconnected, LastStatus.CurrentStatus);
            Assert.False(LastStatus.ErrorOccured);
            Assert.True(AtomModel.IsDisconnected);
            Assert.Equal("Germany", Assert.Single(sessions).CountryName);
        }

        [Fact]
        public async Task QuickConnectTakesTheFastestServer()
        {
            var service = await StartAsync("vpnuser", "vpnpass");
            var connected = new TaskCompletionSource<StatusModel>();
            service.StatusChanged += status =>
            {
                if (status.CurrentStatus != CurrentStatus.Connecting)
                    connected.TrySetResult(status);
            };
            var sessions = new List<AfterConnectionModel>();
            service.DisconnectedOccured += sessions.Add;

            service.QuickConnect("Automatic", false);

            Assert.Same(connected.Task, await Task.WhenAny(connected.Task, Task.Delay(5000)));
            Assert.Equal(CurrentStatus.Connected, connected.Task.Result.CurrentStatus);
            // Amsterdam has the lowest ping of the catalogue.
            Assert.Equal("Netherlands", connected.Task.Result.Country);
            service.Disconnect(true);
            Assert.Equal("Netherlands", Assert.Single(sessions).CountryName);
        }

        [Fact]
        public async Task LocationsFollowTheProtocol()
        {
            var service = await StartAsync("vpnuser", "vpnpass");

            var all = await service.GetCountriesWithPingByProtocol(string.Empty);
            var wireGuard = await service.GetCountriesWithPingByProtocol("wireguard");

            Assert.Contains(all, c => c.CountrySlug == "sg");
            Assert.DoesNotContain(wireGuard, c => c.CountrySlug == "sg");
            Assert.Equal("Amsterdam", (await service.GetFastestLocationByProtocol("wireguard")).City.Name);
        }

        [Fact]
        public async Task UnknownLocationEndsInError()
        {
            var service = await StartAsync("vpnuser", "vpnpass");

            await service.ConnectCity("Atlantis", "Automatic", true);

            Assert.Equal(new[] { CurrentStatus.Connecting, CurrentStatus.Disconnected }, _statuses.Select(s => s.CurrentStatus).ToArray());
            Assert.True(LastStatus.ErrorOccured);
            Assert.Equal("5010", LastStatus.ErrorCode);
            Assert.True(AtomModel.IsDisconnected);
        }

        [Fact]
        public async Task RefusedCredentialsEndInError()
        {
            var service = await StartAsync("vpnuser", "");

            await service.ConnectCountry("us", "Automatic", true, ConnectingFrom.SelectedLocation, null, false, false, false, null, null, null, null, null);

            Assert.True(LastStatus.ErrorOccured);
            Assert.Equal("5001", LastStatus.ErrorCode);
            Assert.False(AtomModel.IsConnected);
        }

        [Fact]
        public async Task ProtocolMissingAtLocationNeedsFallback()
        {
            var service = await StartAsync("vpnuser", "vpnpass");

            // Singapore's server does not offer WireGuard.
            await service.ConnectCountry("sg", "WireGuard", false, ConnectingFrom.SelectedLocation, null, false, false, false, null, null, null, null, null);
            Assert.Equal("5011", LastStatus.ErrorCode);

            await service.ConnectCountry("sg", "WireGuard", true, ConnectingFrom.SelectedLocation, null, false, false, false, null, null, null, null, null);
            Assert.Equal(CurrentStatus.Connected, LastStatus.CurrentStatus);
            Assert.Equal("ikev2", AtomModel.DialedProtocolForConnectionDetails);
            service.Disconnect(true);
        }
    }
}
