/*
 * Declares ServerPreference as a class with no members; UserSettingsModel keeps a list of them.
 */
namespace PelvaTec.Entity.Models
{
    public class ServerPreference
    {

    }
}
