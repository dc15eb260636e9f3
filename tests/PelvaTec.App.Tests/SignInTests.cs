/*
 * Covers sign-in against the stub back end. That includes the browser code exchange, guest
 * sessions, the typed-code screen, the encrypted saved session and token refresh. It also covers
 * forced logout, the VPN-username picker and the account flags set from a VPN username's status.
 * The tests share the process-wide state in Common and the stub back end's state. So each one that
 * changes a provider or a token lifetime restores it in a finally block. Changes to the back end's
 * account lists are made under its Sync lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Descifrar.Infrastructure;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Entity.Models;
using PelvaTec.Infrastructure;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>Sign-in, the saved session, switching VPN username, logout.</summary>
    public class SignInTests
    {
        private readonly IDialerToServerService dialer;

        public SignInTests()
        {
            TestApp.Start();
            dialer = IoC.Get<IDialerToServerService>();
        }

        [Fact]
        public async Task WebSignInGivesProfileAndVpnPassword()
        {
            // The account exists on the back end but is not signed in; a wrong password gives no
            // code at all.
            var account = TestApp.NewAccount();
            Assert.Null(await TestApp.SignInInBrowser(account.Email, "wrong"));

            // The browser's code is exchanged for tokens, and the stored token carries the
            // account's user id.
            await AuthTokenHelper.GenerateAuthToken(await TestApp.SignInInBrowser(account.Email, account.Password));
            var authentication = await AuthTokenHelper.GetAuthToken();
            Assert.Equal(account.UserId, authentication.UserId);

            var profile = await dialer.GetUserProfile();
            Assert.Equal(account.Email, profile.body.Email);
            Assert.True(profile.body.IsFreemium);
            var vpnUser = Assert.Single(profile.body.VPNUsers);
            Assert.Equal("active", vpnUser.status);

            // The key's password comes back encrypted and must decrypt to the one the back end
            // holds for that VPN user.
            var key = await dialer.GetAuthenticationKeyByUserName(vpnUser.username, authentication.UserId);
            Assert.Equal(account.VpnUsers[0].Password, Descifrar.Manager.Decrypt(key.body.password, true));
            // Another user's name is refused with a 404 in the response header, not with an
            // exception.
            Assert.Equal(404, (await dialer.GetAuthenticationKeyByUserName("someone-else", authentication.UserId)).header.response_code);
        }

        [Fact]
        public async Task GuestAccountIsCreatedForTheTokenLoginSession()
        {
            // A token login needs no credentials. Its code opens the session in which the guest
            // account is then created.
            var tokenLogin = await dialer.TokenLogin();
            await AuthTokenHelper.GenerateAuthToken(tokenLogin.body.code);

            var guest = await dialer.CreateGuestAccount();
            Assert.True(guest.body.IsFreemium);
            Assert.Equal("guest", guest.body.ClientType);
            // The profile of the current session is now the guest's.
            Assert.Equal(guest.body.UserId, (await dialer.GetUserProfile()).body.UserId);
            // The code was used up by the exchange.
            await Assert.ThrowsAsync<PelvaTecCoreException>(() => AuthTokenHelper.GenerateAuthToken(tokenLogin.body.code));
        }

        /// <summary>
        /// The code screen sends the trimmed code to the sign-in screen, which exchanges it like
        /// a browser callback; an empty code is not sent and Cancel goes back.
        /// </summary>
        [Fact]
        public async Task TypedCodeSignsIn()
        {
            var account = TestApp.NewAccount();
            var code = await TestApp.SignInInBrowser(account.Email, account.Password);
            using (var published = new Published())
            {
                var screen = IoC.Get<AuthenticationCodeViewModel>();
                screen.Login();
                // With the code box still empty, Login publishes nothing.
                Assert.Empty(published.Of<OnLoginWithGrantCodeRequest>());

                // The padding shows that the code is trimmed before it is published; the untrimmed
                // code would not exchange.
                screen.AuthenticationCode = " " + code + " ";
                screen.Login();
                await AuthTokenHelper.GenerateAuthToken(Assert.Single(published.Of<OnLoginWithGrantCodeRequest>()).GrantCode);
                Assert.Equal(account.UserId, (await AuthTokenHelper.GetAuthToken()).UserId);

                screen.Cancel();
                // Cancel publishes one request to go back to the login screen.
                Assert.Single(published.Of<OnViewActivateLoginScreenOnCancelRequest>());
            }
        }

        /// <summary>
        /// The tokens are saved encrypted; at the next launch a new settings provider reads them
        /// back and they open the session again.
        /// </summary>
        [Fact]
        public async Task SavedSessionIsEncryptedAndRestoredAtTheNextLaunch()
        {
            var account = await TestApp.SignIn();
            var token = (await AuthTokenHelper.GetAuthToken()).Token;
            // The raw access token must not appear anywhere in the settings file's text.
            Assert.DoesNotContain(token, File.ReadAllText(Path.Combine(SettingsLocation.Directory, "user.settings")));

            // Logout drops the session in memory. The provider is then replaced by a new one so
            // that reading back goes through a fresh instance, as at a new launch.
            AuthTokenHelper.Logout();
            var provider = Common.SettingsProvider;
            Common.SettingsProvider = new SettingsProvider(new SymmetricManager());
            try
            {
                // The session is rebuilt only from what the new provider reads from the cache; a
                // working profile call proves it.
                AuthTokenHelper.SetRetrievedTokenToAuthenticationManager(AuthTokenHelper.RetrieveAuthTokenFromCache());
                Assert.Equal(account.Email, (await dialer.GetUserProfile()).body.Email);
            }
            finally
            {
                // Restored so later tests keep the provider the app was started with.
                Common.SettingsProvider = provider;
            }
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedAndTheOldRefreshTokenRefused()
        {
            // The one-second lifetime applies only to the tokens issued during this sign-in; it is
            // reset to 3600 before any later sign-in.
            TestApp.Backend.State.AccessTokenLifetimeSeconds = 1;
            try
            {
                await TestApp.SignIn();
            }
            finally
            {
                TestApp.Backend.State.AccessTokenLifetimeSeconds = 3600;
            }
            var first = await AuthTokenHelper.GetAuthToken();
            // 1100 ms is just past the one-second lifetime, so the next call meets an expired
            // token.
            await Task.Delay(1100);

            // The call still succeeds because the expired token is refreshed, and the cache then
            // holds a different token.
            Assert.Equal(200, (await dialer.GetUserProfile()).header.response_code);
            Assert.NotEqual(first.Token, AuthTokenHelper.RetrieveAuthTokenFromCache().Token);
            // The old refresh token was used up by that refresh, so presenting it again forces a
            // logout.
            await Assert.ThrowsAsync<ForceLogoutException>(() => AuthTokenHelper.GenerateTokenFromRefreshToken(first.RefreshToken));
        }

        [Fact]
        public async Task RefusedSessionForcesLogout()
        {
            var account = await TestApp.SignIn();
            // The back end now refuses every token of this account, so the next call cannot be
            // saved by a refresh.
            TestApp.Backend.State.RevokeSessions(account);

            using (var published = new Published())
            {
                await Assert.ThrowsAsync<ForceLogoutException>(() => dialer.GetUserProfile());
                // Besides the throw, exactly one forced-logout request is published.
                Assert.Single(published.Of<OnForcedLogoutRequest>());
            }
        }

        /// <summary>
        /// The picker lists the profile's VPN usernames with the one in use selected; Switch
        /// makes the picked one current and the overlay comes and goes.
        /// </summary>
        [Fact]
        public async Task SwitchAccountPicksAnotherVpnUsername()
        {
            var account = TestApp.NewAccount();
            // Sync guards the stub back end's state, which its request handlers also read.
            lock (TestApp.Backend.State.Sync)
                account.VpnUsers.Add(TestApp.Backend.State.NewVpnUser("second" + account.Number));
            await AuthTokenHelper.GenerateAuthToken(await TestApp.SignInInBrowser(account.Email, account.Password));
            // The picker reads these shared values, so they are set before it is activated: index
            // 0 is the current username.
            Common.VpnUsernames = (await dialer.GetUserProfile()).body.VPNUsers;
            Common.SelectedVpnUsername = Common.VpnUsernames[0];

            using (var published = new Published())
            {
                var picker = IoC.Get<SwitchAccountViewModel>();
                picker.Activate();
                Assert.True(picker.CanSwitch);
                // Index 1 is the username added above, given that the profile lists them in the
                // order the back end stored them.
                picker.SelectAccount(picker.VpnUsernames[1]);
                picker.Switch();

                Assert.Equal("second" + account.Number, Common.SelectedVpnUsername.username);
                Assert.False(Common.SwitchAccountCancelled);
                // The overlay is shown and then hidden, in that order.
                Assert.Equal(new[] { true, false }, published.Of<OnShowOverlay>().Select(x => x.ShowOverlayScreen));
            }
        }

        /// <summary>
        /// The account flags a VPN username starts with come from its status as the back end
        /// reports it; the expiry reason becomes the prompt's text.
        /// </summary>
        [Fact]
        public async Task VpnUsernameStatusSetsTheAccountFlags()
        {
            var account = await TestApp.SignIn();
            lock (TestApp.Backend.State.Sync)
            {
                // Yesterday's expiry with a reason makes this username expired.
                account.VpnUsers[0].Expiry = DateTime.UtcNow.AddDays(-1);
                account.VpnUsers[0].ExpiryReason = "Your plan ended";
                // A disabled username with no expiry set.
                account.VpnUsers.Add(new Stubs.Backend.VpnUser { Username = "off" + account.Number, Disabled = true });
            }
            var users = (await dialer.GetUserProfile()).body.VPNUsers;

            Common.SetDefaultUserValues(users[0]);
            Assert.True(Common.HasSubscription && Common.IsExpiredUser);
            Assert.False(Common.IsDisabledUser);
            Assert.Equal("Your plan ended", Common.AccountExpiredMessage);

            // Switching to the disabled username clears the expired flag and the message left by
            // the previous call.
            Common.SetDefaultUserValues(users[1]);
            Assert.True(Common.IsDisabledUser);
            Assert.False(Common.IsExpiredUser);
            Assert.Null(Common.AccountExpiredMessage);

            // With no username there is no subscription.
            Common.SetDefaultUserValues(null);
            Assert.False(Common.HasSubscription);
        }
    }
}
