/*
 * Two exit flags, disconnect and relaunch, both false unless set.
 */
namespace PelvaTec.App.Models
{
    public class OnAppExitRequest
    {
        public bool ShouldDisconnect { get; set; }

        public bool ShouldRelaunch { get; set; }
    }
}
