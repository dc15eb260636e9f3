// Stand-in for MahApps.Metro (not served by NuGet here): the few types the view models name.
namespace MahApps.Metro.Controls
{
    public enum FlyoutTheme
    {
        Dark,
        Light
    }

    public enum Position
    {
        Bottom
    }

    /// <summary>Arguments of a hamburger menu item click.</summary>
    public class ItemClickEventArgs : System.EventArgs
    {
        public ItemClickEventArgs(object clickedItem)
        {
            ClickedItem = clickedItem;
        }

        public object ClickedItem { get; }
    }

    /// <summary>The busy indicator; here only its state, which the view models read back.</summary>
    public class ProgressRing
    {
        public bool IsActive { get; set; }
    }
}
