using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// Common is shared static state, so its tests run one after another in this class.
    /// </summary>
    public class CommonTests
    {
        public CommonTests()
        {
            ComponentRegister.RegisterContainer();
            ComponentRegister.RegisterInstance<IEventAggregator>(new EventAggregator());
            IoC.GetInstance = ComponentRegister.Resolve;
            IoC.GetAllInstances = ComponentRegister.ResolveAll;
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            AtomModel.IsSplitEnable = false;
            Common.loginReply = null;
            Common.SelectedVpnUsername = null;
        }

        [Fact]
        public void GenerateLinkFillsTheAccountPlaceholders()
        {
            Common.SelectedVpnUsername = new VpnUsername { username = "vpn user" };
            AtomModel.UUID = "u-1";
            AtomModel.UserToken = "t&2";
            Common.UserEmail = "a@b.example";

            Assert.Equal("https://m.example/applinks/home?username=vpn%20user&uuid=u-1&token=t%262",
                Common.GenerateLink("https://m.example/applinks/home?_username__uuid__token_"));
            Assert.Equal("https://m.example/autologin?redirect_to=billing&username=vpn%20user&uuid=u-1&token=t%262",
                Common.GenerateLink("https://m.example/autologin?redirect_to=billing_username__uuid__token_"));
            Assert.Equal("https://p.example/pwm?email=a%40b.example", Common.GenerateLink("https://p.example/pwm?email=_user_email_"));

            Common.SelectedVpnUsername = null;
            AtomModel.UUID = null;
            AtomModel.UserToken = null;
            Assert.Equal("https://m.example/applinks/home", Common.GenerateLink("https://m.example/applinks/home?_username__uuid__token_"));
        }

        [Fact]
        public async Task SettingsAndLoginAreSavedAndReadBack()
        {
            Common.SelectedVpnUsername = new VpnUsername { username = "first" };
            Common.LoginType = LoginType.FusionAuth;
            Common.loginReply = new ProfileReply { body = new ProfileReply_body { Email = "a@b.example", Secret = "s1" } };
            Common.UserSettings = new UserSettingsModel { ShowAlerts = false, IsIksEnable = true };
            await Common.SaveSettings();

            Common.UserSettings = new UserSettingsModel();
            Common.LoginType = LoginType.Guest;
            Assert.True(await Common.ReadUserLoginDetail(shouldCheckUserPresence: false));
            Assert.False(Common.UserSettings.ShowAlerts);
            Assert.True(AtomModel.IsIksEnable);
            Assert.Equal(LoginType.FusionAuth, Common.LoginType);
            Assert.Equal("s1", Common.UserSettings.loginReply.body.Secret);

            // Another VPN username never starts with the first one's stored secret.
            Common.SetDefaultUserValues(new VpnUsername { username = "second", status = "EXPIRED" });
            Assert.Null(Common.UserSettings.loginReply);
            Assert.True(Common.IsExpiredUser && Common.HasSubscription);

            await Common.ReadUserLoginDetail(false);
            await Common.RemoveLoginResponse("first");
            Assert.False(await Common.ReadUserLoginDetail(shouldCheckUserPresence: false));
            Assert.False(await Common.ReadUserLoginDetail(shouldCheckUserPresence: true));
        }

        [Fact]
        public void RecentLocationsKeepTheNewestThreeWithoutDuplicates()
        {
            AtomModel.Countries = new List<CountryModel> { new CountryModel { Name = "Norway", CountrySlug = "NO" } };
            AtomModel.LocationsRecent = new List<LocationModel>();
            foreach (var name in new[] { "Norway", "Chile", "Peru", "Kenya", "norway" })
            {
                Common.AddRecentCountryToList(name, "", false, false);
            }
            Assert.Equal(new[] { "Norway", "Kenya", "Peru" }, AtomModel.LocationsRecent.Select(x => x.Name));
            Assert.Equal("NO", AtomModel.LocationsRecent[0].CountrySlug);
        }

        [Fact]
        public void ConnectionOverConnectionRules()
        {
            var mixpanel = new RecordingMixpanel();
            Assert.True(Common.ShouldStartCOC("Norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, mixpanel, null));

            AtomModel.IsConnected = true;
            AtomModel.connectingFrom = ConnectingFrom.Country;
            ConnectionStatus.City = string.Empty;
            ConnectionStatus.Country = "Norway";
            Assert.False(Common.ShouldStartCOC("norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, mixpanel, null));
            Assert.True(Common.ShouldStartCOC("Norway", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, mixpanel, null, true));
            Assert.True(Common.ShouldStartCOC("Chile", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, mixpanel, null));

            AtomModel.IsSplitEnable = true;
            Assert.False(Common.ShouldStartCOC("Chile", ConnectingFrom.SelectedLocation, SelectedInterfaceScreen.ServerList, ConnectedTo.Location, mixpanel, null));
        }

        [Fact]
        public void PremiumGateOpensOnlyForPaidAccounts()
        {
            var dashboard = new PremiumScreenListener();
            IoC.Get<IEventAggregator>().Subscribe(dashboard);

            Assert.True(Common.ValidatePremium(false));
            Assert.False(Common.ValidatePremium(true));
            Common.loginReply = new ProfileReply { body = new ProfileReply_body { IsFreemium = true } };
            Assert.False(Common.ValidatePremium(true));
            Assert.Equal(new[] { true, true }, dashboard.Shown);

            Common.loginReply.body.IsFreemium = false;
            Assert.True(Common.ValidatePremium(true));
            Assert.Equal(2, dashboard.Shown.Count);
        }

        [Fact]
        public void GeneralErrorForKnownAndUnknownCodes()
        {
            var location = Common.GetGeneralError(5010);
            Assert.Equal(Common.GetStringForActionEnum(Action.NavigateLocationEnum), location.Action);
            Assert.Equal("NavigateLocation", location.Action);
            Assert.Equal(5010, location.Code);

            var unknown = Common.GetGeneralError(777);
            Assert.Equal(Action.None.ToString(), unknown.Action);
            Assert.EndsWith(":", unknown.Message.Trim());
            Assert.True(string.IsNullOrEmpty(unknown.Url));
        }

        private class RecordingMixpanel : IMixpanelService
        {
            public List<string> Events { get; } = new List<string>();

            public void FireEvent(string eventName, object hostingId, Dictionary<string, object> properties = null) => Events.Add(eventName);
        }

        private class PremiumScreenListener : IHandle<OnShowSubscribePremium>
        {
            public List<bool> Shown { get; } = new List<bool>();

            public void Handle(OnShowSubscribePremium message) => Shown.Add(message.ShowSubscribePremiumScreen);
        }
    }
}
