/*
 * Class with no members; an instance carries only its type.
 */
namespace PelvaTec.App.Models
{
    public class OnAutoConnecAfterAppLaunch
    {

    }
}
