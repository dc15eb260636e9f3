/*
 * Memberless type; an instance holds no fields or properties.
 */
namespace PelvaTec.App.Models
{
    public class OnViewActivateLoginScreenOnCancelRequest
    {

    }
}
