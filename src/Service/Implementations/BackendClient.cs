using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Entity.Exceptions;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// JSON over HTTP to the back end at the BackendBaseUrl setting. Authorised calls carry the
    /// session's access token; when the back end refuses it (401), or no session is left, the
    /// call throws ForceLogoutException and a forced logout is requested.
    /// </summary>
    internal class BackendClient
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly IEventAggregator events;

        public BackendClient(IEventAggregator events)
        {
            this.events = events;
        }

        private static Uri Address(string relativePath)
        {
            return new Uri(new Uri(PelvaTec.App.Properties.Settings.Default.BackendBaseUrl), relativePath);
        }

        public Task<T> Get<T>(string path, bool authorized = true) where T : class
        {
            return Send<T>(HttpMethod.Get, path, null, authorized);
        }

        public Task<T> Post<T>(string path, object body, bool authorized = true) where T : class
        {
            return Send<T>(HttpMethod.Post, path, body, authorized);
        }

        /// <summary>
        /// Returns the reply, including a refusal the back end describes in JSON (its header
        /// carries the code). A reply that is not JSON and not a success throws.
        /// </summary>
        private async Task<T> Send<T>(HttpMethod method, string path, object body, bool authorized) where T : class
        {
            var (status, text, isJson) = await SendRaw(method, path, body, authorized);
            if (!isJson)
            {
                if ((int)status >= 200 && (int)status < 300 && string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }
                throw new PelvaTecCoreException($"{method} {path} answered {(int)status} without JSON", (int)status);
            }
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// For calls whose reply carries nothing the caller reads: anything but success throws.
        /// </summary>
        public async Task SendExpectingSuccess(HttpMethod method, string path, object body)
        {
            var (status, text, isJson) = await SendRaw(method, path, body, true);
            if ((int)status < 200 || (int)status >= 300)
            {
                throw new PelvaTecCoreException(MessageOf(text, isJson) ?? $"{method} {path} answered {(int)status}", (int)status);
            }
        }

        private async Task<(HttpStatusCode status, string text, bool isJson)> SendRaw(HttpMethod method, string path, object body, bool authorized)
        {
            using (var request = new HttpRequestMessage(method, Address(path)))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                if (authorized)
                {
                    string token;
                    try
                    {
                        token = (await AuthTokenHelper.GetAuthToken()).Token;
                    }
                    catch (ForceLogoutException)
                    {
                        RequestForcedLogout();
                        throw;
                    }
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var isJson = response.Content?.Headers.ContentType?.MediaType == "application/json";

                    if (authorized && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        RequestForcedLogout();
                        throw new ForceLogoutException(MessageOf(text, isJson) ?? "The back end refused the session.");
                    }

                    return (response.StatusCode, text, isJson);
                }
            }
        }

        /// <summary>
        /// Queued on the UI thread rather than run inline, so the failing call finishes before
        /// the shell logs out.
        /// </summary>
        private void RequestForcedLogout()
        {
            events?.Publish(new OnForcedLogoutRequest(), action => action.BeginOnUIThread());
        }

        private static string MessageOf(string text, bool isJson)
        {
            if (!isJson || string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            try
            {
                return (string)JObject.Parse(text)["header"]?["message"];
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
