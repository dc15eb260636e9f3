/*
 * Two flags, ClearTrayIcon and IsLogoutUser, both false by default.
 */
namespace PelvaTec.App.Models
{
    public class OnLogoutAttemptMessage
    {
        public bool ClearTrayIcon { get; set; }

        public bool IsLogoutUser { get; set; }
    }
}
