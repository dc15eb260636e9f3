using PelvaTec.Core.Interfaces;
using PelvaTec.Infrastructure;

namespace PelvaTec.App.Helper
{
    public static class BrowserHelper
    {
        /// <summary>
        /// Opens a page through the program's browser launcher (Common.BrowserLauncher, set at
        /// start-up), or the default browser before there is one. Blank addresses open nothing.
        /// </summary>
        public static void OpenBrowser(string title = null, string url = null, bool inApp = false)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }
            IBrowserLauncher launcher = Common.BrowserLauncher ?? new InAppBrowserLauncher();
            launcher.Open(title, url, inApp);
        }
    }
}
