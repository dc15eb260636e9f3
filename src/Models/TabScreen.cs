namespace PelvaTec.App.Models
{
    public enum TabScreen
    {
        CONNECT,
        Connect,
        ConnectScreen,
        ConnectSideBarItem,
        Devices,
        HAMBURGERMENU_PROFILE_SCREEN,
        Location,
        LoggedInUser,
        Profile,
        Refer_Friend,
        ReferAFriend,
        Settings,
        Setup_Devices,
        SUPPORT,
        Support
    }
}
