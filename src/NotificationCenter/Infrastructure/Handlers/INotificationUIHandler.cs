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
        /// Replaces the shown notifications with these (the back end's full list).
        /// </summary>
        void SetNotifications(IEnumerable<NotificationDTO> notifications);
    }
}
