using System;
using System.Diagnostics;
using PelvaTec.Core.Interfaces;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// Opens pages in the user's default browser (the program has no browser window of its own,
    /// so in-app requests open there too). Only web and mail addresses are opened: a link from
    /// the back end or an app link can never start a program or open a file.
    /// </summary>
    public class InAppBrowserLauncher : IBrowserLauncher
    {
        public bool Open(string title, string url, bool inApp)
        {
            if (!IsWebAddress(url, out Uri address))
            {
                return false;
            }
            try
            {
                using (Process.Start(new ProcessStartInfo(address.AbsoluteUri) { UseShellExecute = true }))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
                return false;
            }
        }

        /// <summary>
        /// An absolute http, https or mailto address.
        /// </summary>
        public static bool IsWebAddress(string url, out Uri address)
        {
            address = null;
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri parsed))
            {
                return false;
            }
            if (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeMailto)
            {
                return false;
            }
            address = parsed;
            return true;
        }
    }
}
