using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Infrastructure.Handlers
{
    /// <summary>
    /// Told by the notification centre what happens to its notifications. The app's
    /// implementation (PelvaTec.App.Handlers.NotificationLifecycleHandler) marks them read and
    /// deletes them on the back end, runs their actions and reports to analytics.
    /// </summary>
    public interface INotificationLifecycleHandler
    {
        /// <summary>
        /// A button was clicked (cta is that button) or the notification was dismissed (cta is
        /// null).
        /// </summary>
        void OnActionPerformed(NotificationActionType type, NotificationDTO notification, ClickToActionDTO cta);

        /// <summary>
        /// A notification the centre had not shown before arrived.
        /// </summary>
        void OnNotificationReceived(NotificationDTO notification);

        void OnReadCountChanged(int numberOfUnreadNotifications);
    }
}
