using System.Diagnostics;
using PelvaTec.Core.Interfaces;

namespace PelvaTec.Infrastructure
{
    /// <summary>
    /// Opens pages in the user's default browser; the program has no browser window of its own,
    /// so in-app requests open there too.
    /// </summary>
    public class InAppBrowserLauncher : IBrowserLauncher
    {
        public void Open(string title, string url, bool inApp)
        {
            using (Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
            {
            }
        }
    }
}
