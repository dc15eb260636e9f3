/*
 * Eleven screen names with implicit values; an unset value is AddTag (0), and inserting a member
 * renumbers the ones after it.
 */
namespace PelvaTec.Entity.Enums
{
    public enum SelectedInterfaceScreen
    {
        AddTag,
        Authentication_View,
        Connectscreen,
        Countries,
        HamburgerMenu,
        Locations,
        LoginScreen,
        Recent,
        ServerList,
        SettingsPopup,
        WelcomeScreen
    }
}
