/*
 * Contains nothing; code can act only on the type of an instance.
 */
namespace PelvaTec.App.Models
{
    public class OnUpdateDedicatedIP
    {

    }
}
