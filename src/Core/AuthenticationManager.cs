using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelvaTec.Core.Models;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Entity.Exceptions;

namespace PelvaTec.Core
{
    /// <summary>
    /// Holds the signed-in session's token and speaks OAuth2 to the sign-in service: the
    /// authorisation-code grant after the browser sign-in and the refresh-token grant.
    /// </summary>
    public class AuthenticationManager
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public AuthenticationManager(string clientId)
        {
            ClientId = clientId;
        }

        public string ClientId { get; }

        /// <summary>
        /// Base address of the sign-in service, e.g. http://127.0.0.1:5080/oauth2/.
        /// </summary>
        public string OAuth2BaseUrl { get; set; }

        /// <summary>
        /// The redirect address registered for this app, e.g. quatevik://home/.
        /// </summary>
        public string CallbackUrl { get; set; }

        /// <summary>
        /// The current session's tokens; null when nobody is signed in.
        /// </summary>
        public Authentication Authentication { get; set; }

        /// <summary>
        /// The page where the user signs in (or signs up) and that sends the code back to
        /// <see cref="CallbackUrl"/>.
        /// </summary>
        public string GetAuthorizationUrl(bool signup)
        {
            return Endpoint("authorize")
                + "?response_type=code"
                + "&client_id=" + Uri.EscapeDataString(ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(RequireCallbackUrl())
                + "&screen=" + (signup ? "signup" : "login");
        }

        /// <summary>
        /// Exchanges an authorisation code for tokens and makes them the current session.
        /// </summary>
        public async Task<Authentication> RequestTokenWithCode(string code)
        {
            Authentication = await RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", RequireCallbackUrl() },
                { "client_id", ClientId }
            }, isRefresh: false);
            return Authentication;
        }

        /// <summary>
        /// Exchanges a refresh token for new tokens and makes them the current session. A
        /// refused refresh token ends the session with <see cref="ForceLogoutException"/>.
        /// </summary>
        public async Task<Authentication> RequestTokenWithRefreshToken(string refreshToken)
        {
            Authentication = await RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", refreshToken },
                { "client_id", ClientId }
            }, isRefresh: true);
            return Authentication;
        }

        private async Task<Authentication> RequestToken(Dictionary<string, string> form, bool isRefresh)
        {
            var requestedAt = DateTime.UtcNow;
            using (var content = new FormUrlEncodedContent(form))
            using (var response = await Http.PostAsync(Endpoint("token"), content).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject reply = null;
                try
                {
                    reply = JObject.Parse(text);
                }
                catch (JsonException)
                {
                }

                if (!response.IsSuccessStatusCode || string.IsNullOrEmpty((string)reply?["access_token"]))
                {
                    var message = (string)reply?["error_description"] ?? (string)reply?["error"] ?? response.ReasonPhrase;
                    // The sign-in service answers invalid_grant (400) or 401 when it refuses the
                    // grant; for a refresh token that means the session is over.
                    if (isRefresh && (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized))
                    {
                        throw new ForceLogoutException(message);
                    }
                    throw new PelvaTecCoreException(message, (int)response.StatusCode);
                }

                return new Authentication
                {
                    Token = (string)reply["access_token"],
                    TokenType = (string)reply["token_type"],
                    ExpiresIn = (int?)reply["expires_in"] ?? 0,
                    RefreshToken = (string)reply["refresh_token"],
                    RefreshTokenExpiresIn = (int?)reply["refresh_token_expires_in"] ?? 0,
                    UserId = (string)reply["userId"],
                    TokenGenerationTime = requestedAt
                };
            }
        }

        private string Endpoint(string name)
        {
            if (string.IsNullOrEmpty(OAuth2BaseUrl))
            {
                throw new InvalidOperationException("The sign-in service address is not set.");
            }
            return new Uri(new Uri(OAuth2BaseUrl), name).ToString();
        }

        private string RequireCallbackUrl()
        {
            if (string.IsNullOrEmpty(CallbackUrl))
            {
                throw new InvalidOperationException("The sign-in callback address is not set.");
            }
            return CallbackUrl;
        }
    }
}
