/*
 * Declares no members, so an instance holds no data of its own.
 */
namespace PelvaTec.App.Models
{
    public class ShowP2PLocations
    {

    }
}
