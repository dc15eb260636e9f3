/*
 * Holds ShowSwitchAccountLoader, a bool that is false unless set.
 */
namespace PelvaTec.App.Models
{
    public class OnShowSwitchAccountLoader
    {
        public bool ShowSwitchAccountLoader { get; set; }
    }
}
