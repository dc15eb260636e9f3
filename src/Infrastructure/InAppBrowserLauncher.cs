using PelvaTec.Core.Interfaces;

namespace PelvaTec.Infrastructure
{
    public class InAppBrowserLauncher : IBrowserLauncher
    {

    }
}
