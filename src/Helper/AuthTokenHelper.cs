using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using PelvaTec.Core;
using PelvaTec.Core.Interfaces;
using PelvaTec.Core.Models;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// The OAuth2 authorisation-code sign-in: opens the sign-in page in the browser, exchanges
    /// the code that comes back through the app's URI scheme for tokens, keeps them in the
    /// settings (AuthenticationJson) and refreshes the access token when it has expired. The
    /// current token lives in the authentication manager made by the registered IFactory.
    /// </summary>
    public static class AuthTokenHelper
    {
        private static readonly SemaphoreSlim refreshGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The last code exchange or refresh started. GetAuthToken waits for it, so a caller that
        /// asks while an exchange is under way gets the new token.
        /// </summary>
        private static Task pendingRequest = Task.FromResult(true);

        private static AuthenticationManager Manager => IoC.Get<IFactory>().GetAuthenticationManager();

        private static ISettingsProvider Settings => Common.SettingsProvider;

        #region Addresses

        public static async Task SetAccessibleOAuth2URL(IOAuth2BaseURLProvider provider)
        {
            Manager.OAuth2BaseUrl = await provider.GetOAuth2BaseURL();
        }

        public static async Task SetAccessibleCallbackURL(IOAuth2BaseURLProvider provider)
        {
            Manager.CallbackUrl = await provider.GetCallbackURL();
        }

        /// <summary>
        /// Addresses not set yet (the sign-in screen sets them when it activates) are taken from
        /// the registered provider.
        /// </summary>
        private static async Task EnsureAddresses()
        {
            if (string.IsNullOrEmpty(Manager.OAuth2BaseUrl))
            {
                await SetAccessibleOAuth2URL(IoC.Get<IOAuth2BaseURLProvider>());
            }
            if (string.IsNullOrEmpty(Manager.CallbackUrl))
            {
                await SetAccessibleCallbackURL(IoC.Get<IOAuth2BaseURLProvider>());
            }
        }

        #endregion

        #region Sign-in

        /// <summary>
        /// Opens the sign-in page, or the sign-up page when <paramref name="signup"/> is set, in
        /// the default browser. The code comes back later as quatevik://home/?code=...
        /// </summary>
        public static void IntiateTokenRequest(bool signup)
        {
            var url = Manager.GetAuthorizationUrl(signup);
            BrowserHelper.OpenBrowser(url: url);
        }

        /// <summary>
        /// Exchanges the authorisation code for an access and refresh token and saves them.
        /// </summary>
        public static Task GenerateAuthToken(string code)
        {
            var request = ExchangeCode(code);
            pendingRequest = request;
            return request;
        }

        private static async Task ExchangeCode(string code)
        {
            await EnsureAddresses();
            Keep(await Manager.RequestTokenWithCode(code));
        }

        /// <summary>
        /// Replaces the session's tokens with new ones for the refresh token and saves them. A
        /// refused refresh token throws ForceLogoutException.
        /// </summary>
        public static Task GenerateTokenFromRefreshToken(string refreshToken)
        {
            var request = Refresh(refreshToken);
            pendingRequest = request;
            return request;
        }

        private static async Task Refresh(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ForceLogoutException("The session has no refresh token.");
            }

            await EnsureAddresses();
            Keep(await Manager.RequestTokenWithRefreshToken(refreshToken));
        }

        /// <summary>
        /// The current session's tokens, refreshed first when the access token has expired.
        /// Waits for a code exchange or refresh still under way. Without a session it throws
        /// ForceLogoutException.
        /// </summary>
        public static async Task<Authentication> GetAuthToken()
        {
            try
            {
                await pendingRequest;
            }
            catch (Exception)
            {
                // Whoever started the request has its failure; the session state is read below.
            }

            await refreshGate.WaitAsync();
            try
            {
                var authentication = Manager.Authentication;
                if (authentication == null)
                {
                    throw new ForceLogoutException("Nobody is signed in.");
                }

                if (authentication.IsTokenExpired)
                {
                    await Refresh(authentication.RefreshToken);
                    authentication = Manager.Authentication;
                }

                return authentication;
            }
            finally
            {
                refreshGate.Release();
            }
        }

        /// <summary>
        /// Forgets the session's tokens in memory. The callers clear the saved copy.
        /// </summary>
        public static void Logout()
        {
            pendingRequest = Task.FromResult(true);
            Manager.Authentication = null;
        }

        #endregion

        #region Saved session

        public static bool IsAuthTokenAvailableInCache()
        {
            return !string.IsNullOrWhiteSpace(Settings?.AuthenticationJson);
        }

        /// <summary>
        /// The tokens saved by the last sign-in or refresh, or null when there are none or they
        /// cannot be read.
        /// </summary>
        public static Authentication RetrieveAuthTokenFromCache()
        {
            var json = Settings?.AuthenticationJson;
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                var authentication = JsonConvert.DeserializeObject<Authentication>(json);
                return string.IsNullOrEmpty(authentication?.Token) ? null : authentication;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static void SetRetrievedTokenToAuthenticationManager(Authentication authentication)
        {
            Manager.Authentication = authentication;
        }

        private static void Keep(Authentication authentication)
        {
            var settings = Settings;
            if (settings == null)
            {
                return;
            }

            settings.AuthenticationJson = JsonConvert.SerializeObject(authentication);
            settings.SaveSettings();
        }

        #endregion
    }
}
