namespace PelvaTec.App.Helper
{
    public static class Constants
    {
        /// <summary>
        /// The member area's add-on page; Common.GenerateLink fills in the account.
        /// </summary>
        public const string UrlMemberAreaAddons = "https://www.provider.example/applinks/addons?_username__uuid__token_";
    }
}
