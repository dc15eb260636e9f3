/*
 * Names actions; an unset value reads as AccountSecurity (0), since None is 7.
 */
namespace PelvaTec.Entity.Enums
{
    public enum Action
    {
        AccountSecurity,
        Error,
        InstallPureApp,
        Link,
        Logout,
        NavigateConnectEnum,
        NavigateLocationEnum,
        None,
        SettingsLocation
    }
}
