using System;
using System.Threading.Tasks;
using PelvaTec.Core.Interfaces;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// The sign-in service lives under "oauth2/" of the back end named by the BackendBaseUrl
    /// setting; the browser comes back through the app's own URI scheme.
    /// </summary>
    public class OAuth2BaseURLProvider : IOAuth2BaseURLProvider
    {
        private const string CallbackURL = "quatevik://home/";

        public Task<string> GetOAuth2BaseURL()
        {
            var backend = new Uri(PelvaTec.App.Properties.Settings.Default.BackendBaseUrl);
            return Task.FromResult(new Uri(backend, "oauth2/").ToString());
        }

        public Task<string> GetCallbackURL()
        {
            return Task.FromResult(CallbackURL);
        }
    }
}
