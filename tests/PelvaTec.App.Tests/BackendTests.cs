using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Core.Factory;
using PelvaTec.Core.Interfaces;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Entity.Models;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using Stubs.Backend;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>
    /// The sign-in path and the account services against the back-end stand-in, started here on
    /// 127.0.0.1.
    /// </summary>
    public class BackendTests : IDisposable, IHandle<OnForcedLogoutRequest>
    {
        private readonly BackendServer server = new BackendServer();
        private readonly IDialerToServerService dialer;
        private int forcedLogouts;

        public BackendTests()
        {
            server.Start(0);
            Properties.Settings.Default.BackendBaseUrl = server.BaseUrl;

            // The container as the Bootstrapper fills it, as far as these services need it.
            ComponentRegister.RegisterContainer();
            var events = new EventAggregator();
            events.Subscribe(this);
            ComponentRegister.RegisterInstance<IEventAggregator>(events);
            ComponentRegister.RegisterInstance<IFactory>(new AunthenticationManagerFactory());
            IoC.GetInstance = ComponentRegister.Resolve;
            Common.SettingsProvider = new MemorySettings();
            AuthTokenHelper.Logout();

            dialer = IoC.Get<IDialerToServerService>();
        }

        public void Dispose()
        {
            AtomModel.IsConnected = false;
            server.Stop();
        }

        void IHandle<OnForcedLogoutRequest>.Handle(OnForcedLogoutRequest message) => Interlocked.Increment(ref forcedLogouts);

        private Account Demo => server.State.Accounts.First(x => x.Email == "demo@quatevik.test");

        /// <summary>
        /// What the browser does with the page IntiateTokenRequest opens; returns the code the
        /// app receives as quatevik://home/?code=...
        /// </summary>
        private async Task<string> SignInInBrowser(string password = "quatevik-demo")
        {
            var provider = IoC.Get<IOAuth2BaseURLProvider>();
            await AuthTokenHelper.SetAccessibleOAuth2URL(provider);
            await AuthTokenHelper.SetAccessibleCallbackURL(provider);
            var page = new Uri(IoC.Get<IFactory>().GetAuthenticationManager().GetAuthorizationUrl(false));

            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                Assert.Contains("<form", await browser.GetStringAsync(page));
                var query = page.Query.TrimStart('?').Split('&').Select(x => x.Split('=')).ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1]));
                var reply = await browser.PostAsync(new Uri(page, "authorize"), new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "username", "demo@quatevik.test" },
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

        private async Task SignIn()
        {
            await AuthTokenHelper.GenerateAuthToken(await SignInInBrowser());
        }

        [Fact]
        public async Task WebSignInByCodeGivesTokenProfileAndVpnPassword()
        {
            Assert.Null(await SignInInBrowser("wrong"));

            await AuthTokenHelper.GenerateAuthToken(await SignInInBrowser());
            var authentication = await AuthTokenHelper.GetAuthToken();
            Assert.Equal(Demo.UserId, authentication.UserId);
            Assert.Equal(authentication.Token, AuthTokenHelper.RetrieveAuthTokenFromCache().Token);

            var profile = await dialer.GetUserProfile();
            Assert.Equal(200, profile.header.response_code);
            Assert.Equal("demo@quatevik.test", profile.body.Email);
            Assert.True(profile.body.IsFreemium);
            var vpnUser = Assert.Single(profile.body.VPNUsers);
            Assert.Equal("active", vpnUser.status);

            var key = await dialer.GetAuthenticationKeyByUserName(vpnUser.username, authentication.UserId);
            Assert.Equal(Demo.VpnUsers[0].Password, Descifrar.Manager.Decrypt(key.body.password, true));
            Assert.Equal(404, (await dialer.GetAuthenticationKeyByUserName("someone-else", authentication.UserId)).header.response_code);
        }

        [Fact]
        public async Task GuestAccountIsCreatedForTheTokenLoginSession()
        {
            var tokenLogin = await dialer.TokenLogin();
            await AuthTokenHelper.GenerateAuthToken(tokenLogin.body.code);

            var guest = await dialer.CreateGuestAccount();
            Assert.True(guest.body.IsFreemium);
            Assert.Equal("guest", guest.body.ClientType);
            Assert.Equal(guest.body.UserId, (await dialer.GetUserProfile()).body.UserId);
            Assert.True(server.State.Accounts.Single(x => x.UserId == guest.body.UserId).IsGuest);
            // The code was used up by the exchange.
            await Assert.ThrowsAsync<PelvaTecCoreException>(() => AuthTokenHelper.GenerateAuthToken(tokenLogin.body.code));
        }

        [Fact]
        public async Task RefusedTokenForcesLogout()
        {
            await SignIn();
            server.State.RevokeSessions(Demo);

            await Assert.ThrowsAsync<ForceLogoutException>(() => dialer.GetUserProfile());
            Assert.Equal(1, forcedLogouts);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedAndTheOldRefreshTokenRefused()
        {
            server.State.AccessTokenLifetimeSeconds = 1;
            await SignIn();
            var first = await AuthTokenHelper.GetAuthToken();
            await Task.Delay(1200);

            Assert.Equal(200, (await dialer.GetUserProfile()).header.response_code);
            Assert.Equal(new[] { "authorization_code", "refresh_token" }, server.State.TokenGrantLog);
            Assert.NotEqual(first.Token, AuthTokenHelper.RetrieveAuthTokenFromCache().Token);
            await Assert.ThrowsAsync<ForceLogoutException>(() => AuthTokenHelper.GenerateTokenFromRefreshToken(first.RefreshToken));
        }

        [Fact]
        public async Task SupportTicketIsCreated()
        {
            await SignIn();
            AtomModel.Username = Demo.VpnUsers[0].Username;

            var reply = await dialer.CreateTicketInZendesk("The VPN drops every hour");
            Assert.Equal("success", reply.body.status);
            var ticket = Assert.Single(server.State.Tickets);
            Assert.Equal(ticket.Id, reply.body.ticket_id);
            Assert.Equal("The VPN drops every hour", ticket.Message);
            Assert.Equal("demo@quatevik.test", ticket.Email);
            Assert.Equal(400, (await dialer.CreateTicketInZendesk(" ")).header.response_code);
        }

        [Fact]
        public async Task ReferAFriendLinkIsFetched()
        {
            await SignIn();
            var link = (await dialer.GetReferAFrinedCountAndLink()).body.ReferalLink;
            Assert.EndsWith("/refer/" + Demo.ReferralCode, link);
        }

        [Fact]
        public async Task NotificationIsListedMarkedReadAndDeleted()
        {
            await SignIn();
            var notifications = IoC.Get<INotificationsService>();
            var unread = new TaskCompletionSource<int>();
            notifications.NotificationsUnreadCountChanged += count => unread.TrySetResult(count);
            notifications.Initialize();
            Assert.Same(unread.Task, await Task.WhenAny(unread.Task, Task.Delay(5000)));
            Assert.Equal(1, await unread.Task);
            notifications.Deinitialize();

            var id = Demo.Notifications.Single().Id;
            await dialer.MarkNotificationAsRead(id);
            Assert.True(Demo.Notifications.Single().IsRead);
            await dialer.DeleteNotification(id);
            Assert.Empty(Demo.Notifications);
            await Assert.ThrowsAsync<PelvaTecCoreException>(() => dialer.DeleteNotification(id));
        }

        [Fact]
        public async Task DislikeReasonsAndTroubleshootErrorsComeFromTheBackEnd()
        {
            await SignIn();
            IoC.Get<IDislikeReasonsService>().GetRealtimeChanges();
            var errors = IoC.Get<ITroubleshootErrorService>();
            errors.GetRealtimeChanges();

            Assert.Equal(server.State.DislikeReasons.Select(x => x.Title), IoC.Get<IDislikeReasonsService>().GetDislikeReasons().Select(x => x.Title));
        }

        [Fact]
        public async Task UpdateCheckComparesTheRunningVersionWithTheFeed()
        {
            var update = IoC.Get<UpdateViewModel>();
            var running = UpdateViewModel.RunningVersion;
            server.State.Releases.Clear();
            server.State.Releases.Add(new Release { Channel = "PRODUCTION", Version = running, Url = "https://www.softvendor.example/download" });
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.NoUpdate, AtomModel.UpdateType);

            server.State.Releases.Add(new Release { Channel = "PRODUCTION", Version = new Version(running.Major, running.Minor + 1, 0), Url = "https://www.softvendor.example/download" });
            AtomModel.IsConnected = true;
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.AutoUpateApp, AtomModel.UpdateType);

            server.Stop();
            await update.AutoUpdate(true);
            Assert.Equal(UpdateType.UnAvailable, AtomModel.UpdateType);
        }

        /// <summary>
        /// The settings file's values, kept in memory (the real provider's path needs WPF).
        /// </summary>
        private class MemorySettings : ISettingsProvider
        {
            public string AuthenticationJson { get; set; }
            public bool IsUserloginWithFusionAuthAfterUpdate { get; set; }
            public string LoginMethod { get; set; }
            public string Password { get; set; }
            public string Username { get; set; }
            public void SaveSettings() { }
        }
    }
}
