// Stand-in for Microsoft.Toolkit.Uwp.Notifications (its net48 build needs
// Microsoft.Windows.SDK.Contracts, not served here): the activation event of a toast. The
// program shows its toasts as tray balloons and reports their clicks through Activate.
namespace Microsoft.Toolkit.Uwp.Notifications
{
    public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

    public class ToastNotificationActivatedEventArgsCompat
    {
        public string Argument { get; set; }
    }

    public static class ToastNotificationManagerCompat
    {
        public static event OnActivated OnActivated;

        /// <summary>Raises OnActivated for the toast that carried this argument.</summary>
        public static void Activate(string argument)
        {
            OnActivated?.Invoke(new ToastNotificationActivatedEventArgsCompat { Argument = argument });
        }
    }
}
