/*
 * Carries IsReinitialize, a bool that is false unless explicitly set.
 */
namespace PelvaTec.App.Models
{
    public class OnUserSwitchedRequest
    {
        public bool IsReinitialize { get; set; }
    }
}
