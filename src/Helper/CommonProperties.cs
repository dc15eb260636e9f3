using PelvaTec.App.Interface;

namespace PelvaTec.App.Helper
{
    /// <summary>
    /// Flags that the dashboard and the settings share.
    /// </summary>
    public class CommonProperties : ICommonProperties
    {
        public bool IsHidePopupsForDeepLinkActions { get; set; }
    }
}
