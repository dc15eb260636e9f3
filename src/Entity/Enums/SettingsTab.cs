/*
 * The values are pinned explicitly, so reordering the members keeps their numbers.
 */
namespace PelvaTec.Entity.Enums
{
    public enum SettingsTab
    {
        Settings = 0,
        Protocols = 1
    }
}
