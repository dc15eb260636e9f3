/*
 * A memberless class; its instances hold no state at all.
 */
namespace PelvaTec.App.Models
{
    public class OnForcedLogoutRequest
    {

    }
}
