/*
 * No properties or methods; the class's type alone is its content.
 */
namespace PelvaTec.App.Models
{
    public class OnShowSwitchAccountRequest
    {

    }
}
