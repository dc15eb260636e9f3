/*
 * Callbacks for connecting, with optional country, protocol and URL, or for opening a screen, the
 * members area or a URL.
 */
namespace PelvaTec.App.Handlers
{
    public interface INotificationDelegates
    {
        void Connect(string _country = null, string _protocol = null, string _url = null, bool _isDeepLink = false, bool _intrusive = false);
        void OpenMembersArea(string destination);
        void OpenScreen(string screen);
        void OpenUrl(string url);
    }
}
