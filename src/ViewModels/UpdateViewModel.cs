using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Implementations;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// Checks the update feed for a newer release of the release channel and reports the
    /// outcome in AtomModel.UpdateType.
    /// </summary>
    public class UpdateViewModel
    {
        private readonly BackendClient client;

        public UpdateViewModel(IEventAggregator events)
        {
            client = new BackendClient(events);
        }

        /// <summary>
        /// NoUpdate (UnAvailable is the same value, so the two cannot be told apart): the feed
        /// could not be read, or this is the latest release. Otherwise a newer release exists:
        /// when the user did not ask and automatic updates are off it is left alone (None); while
        /// the VPN is connected or connecting it waits for the disconnect (AutoUpateApp, run
        /// again from there); else its download opens (None).
        /// </summary>
        public async Task AutoUpdate(bool isUserInitiated)
        {
            UpdateFeed feed;
            Version latest;
            try
            {
                var channel = Properties.Settings.Default.ReleaseTypeCode ?? string.Empty;
                feed = await client.Get<UpdateFeed>("update/latest?channel=" + Uri.EscapeDataString(channel), authorized: false);
                if (feed == null || !Version.TryParse(feed.version, out latest))
                {
                    AtomModel.UpdateType = UpdateType.UnAvailable;
                    return;
                }
            }
            catch (Exception)
            {
                AtomModel.UpdateType = UpdateType.UnAvailable;
                return;
            }

            if (Normalize(latest) <= Normalize(RunningVersion))
            {
                AtomModel.UpdateType = UpdateType.NoUpdate;
                return;
            }

            if (!isUserInitiated && !Properties.Settings.Default.AutoUpdate)
            {
                AtomModel.UpdateType = UpdateType.None;
                return;
            }

            if (AtomModel.IsConnected || AtomModel.IsConnecting)
            {
                AtomModel.UpdateType = UpdateType.AutoUpateApp;
                return;
            }

            Helper.BrowserHelper.OpenBrowser(url: feed.url);
            AtomModel.UpdateType = UpdateType.None;
        }

        /// <summary>
        /// The version of the running program.
        /// </summary>
        public static Version RunningVersion => typeof(UpdateViewModel).Assembly.GetName().Version;

        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        private class UpdateFeed
        {
            public string version { get; set; }
            public string url { get; set; }
        }
    }
}
