/*
 * A single ShowOverlayScreen flag, false in a newly created instance.
 */
namespace PelvaTec.App.Models
{
    public class OnShowOverlay
    {
        public bool ShowOverlayScreen { get; set; }
    }
}
