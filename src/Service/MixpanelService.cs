/*
 * Builds a JSON body of event name, distinct_id, the static Token and properties, and posts it
 * unawaited to track under the back-end base address. A caller never learns whether an event
 * arrived.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service
{
    /// <summary>
    /// Sends analytics events to the intake at {base address}track as JSON. Nothing is sent
    /// while the tracker is muted.
    /// </summary>
    public class MixpanelService : IMixpanelService
    {
        private static readonly HttpClient client = new HttpClient();

        public static string Token { get; set; }

        public void FireEvent(string eventName, object hostingId, Dictionary<string, object> properties = null)
        {
            if (App.Common.MuteTracker)
            {
                return;
            }
            // Null properties become an empty object, so the body always carries the field.
            var payload = new Dictionary<string, object>
            {
                ["event"] = eventName,
                ["distinct_id"] = hostingId,
                ["token"] = Token,
                ["properties"] = properties ?? new Dictionary<string, object>(),
            };
            // Discarding the task spares the caller a wait; Send catches every exception.
            _ = Send(JsonConvert.SerializeObject(payload));
        }

        private static async Task Send(string json)
        {
            try
            {
                // A base ending in /api/ gives .../api/track, while one ending in /api gives
                // .../track, since a last segment without a slash is replaced.
                var url = new Uri(new Uri(App.Properties.Settings.Default.BackendBaseUrl), "track");
                using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                using (await client.PostAsync(url, content).ConfigureAwait(false))
                {
                }
            }
            catch (Exception)
            {
                // Analytics never interrupts the program.
            }
        }
    }
}
