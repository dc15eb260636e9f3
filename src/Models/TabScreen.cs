namespace PelvaTec.App.Models
{
    /// <summary>
    /// AtomModel.ActiveTab. Aliases are one screen.
    /// </summary>
    public enum TabScreen
    {
        // The quick-connect screen (the dashboard's first screen).
        Connect,
        ConnectScreen = Connect,
        ConnectSideBarItem = Connect,
        // The locations screen.
        Location,
        CONNECT = Location,
        Devices,
        Setup_Devices = Devices,
        ReferAFriend,
        Refer_Friend = ReferAFriend,
        Support,
        SUPPORT = Support,
        Profile,
        HAMBURGERMENU_PROFILE_SCREEN = Profile,
        Settings,
        LoggedInUser
    }
}
