using System.Collections.Generic;
using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Infrastructure.Handlers
{
    /// <summary>
    /// The notification centre as the notifications source sees it: the source hands it the
    /// notifications, the centre shows them and reports what the user does to its
    /// INotificationLifecycleHandler. The methods may be called from any thread.
    /// </summary>
    public interface INotificationUIHandler
    {
        /// <summary>
        /// Two-letter language code the texts are shown in.
        /// </summary>
        string Locale { get; set; }

        /// <summary>
        /// Notifications shown and not yet read.
        /// </summary>
        int UnreadCount { get; }

        /// <summary>
        /// Replaces the shown notifications with these (the back end's full list).
        /// </summary>
        void SetNotifications(IEnumerable<NotificationDTO> notifications);

        /// <summary>
        /// Adds one notification, or updates the shown one with the same Id.
        /// </summary>
        void AddNotification(NotificationDTO notification);

        /// <summary>
        /// Removes the notification with this Id, if shown.
        /// </summary>
        void RemoveNotification(string notificationId);
    }
}
