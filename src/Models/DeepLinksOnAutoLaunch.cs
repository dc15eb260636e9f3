/*
 * Empty class; an instance carries only its type, no data.
 */
namespace PelvaTec.App.Models
{
    public class DeepLinksOnAutoLaunch
    {

    }
}
