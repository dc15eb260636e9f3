namespace PelvaTec.App.Helper
{
    public static class Constants
    {
        public static string UrlMemberAreaAddons { get; set; }
    }
}
