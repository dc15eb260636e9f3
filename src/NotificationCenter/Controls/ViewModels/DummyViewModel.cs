using System.Collections.Generic;
using Caliburn.Micro;
using NotificationCenter.Infrastructure.Handlers;
using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Controls.ViewModels
{
    /// <summary>
    /// The notification centre as the app's Notifications screen holds it, and the
    /// INotificationUIHandler the notifications source feeds. It passes everything to the
    /// centre's NotificationViewModel, which its view shows.
    /// </summary>
    public class DummyViewModel : PropertyChangedBase, INotificationUIHandler
    {
        public DummyViewModel(NotificationViewModel notificationCenter)
        {
            NotificationCenter = notificationCenter;
        }

        public NotificationViewModel NotificationCenter { get; }

        public string Locale
        {
            get { return NotificationCenter.Locale; }
            set { NotificationCenter.Locale = value; }
        }

        /// <summary>
        /// The notifications shown now, as a copy that can be read on any thread.
        /// </summary>
        public List<NotificationItemViewModel> Notifications => NotificationCenter.Snapshot();

        public void SetNotifications(IEnumerable<NotificationDTO> notifications)
        {
            NotificationCenter.SetNotifications(notifications);
        }
    }
}
