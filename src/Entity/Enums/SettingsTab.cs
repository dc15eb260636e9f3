namespace PelvaTec.Entity.Enums
{
    public enum SettingsTab
    {
        Protocols,
        Settings
    }
}
