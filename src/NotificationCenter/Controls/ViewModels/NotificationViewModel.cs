using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NotificationCenter.Infrastructure.Handlers;
using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Controls.ViewModels
{
    /// <summary>
    /// The notification centre: the list of notifications (newest first), the unread count and
    /// the language of the texts. What the user does (a button, dismiss) and what changes (a new
    /// notification, the unread count) is reported to the lifecycle handler.
    /// </summary>
    public class NotificationViewModel : PropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// The button action that removes the notification, as NotificationLifecycleHandler
        /// knows it.
        /// </summary>
        private const string DismissAction = "dismiss";

        private readonly object _sync = new object();
        private readonly HashSet<string> _receivedIds = new HashSet<string>();
        private string _locale = "en";
        private int _unreadCount;

        #endregion Fields

        #region Constructor

        public NotificationViewModel(INotificationLifecycleHandler lifecycleHandler)
        {
            LifecycleHandler = lifecycleHandler;
        }

        #endregion Constructor

        #region Properties

        private INotificationLifecycleHandler LifecycleHandler { get; set; }

        public BindableCollection<NotificationItemViewModel> Notifications { get; } = new BindableCollection<NotificationItemViewModel>();

        public int UnreadCount
        {
            get { return _unreadCount; }
            private set
            {
                _unreadCount = value;
                NotifyOfPropertyChange(() => UnreadCount);
            }
        }

        /// <summary>
        /// Changing it re-reads every shown text in the new language.
        /// </summary>
        public string Locale
        {
            get { return _locale; }
            set
            {
                _locale = value;
                NotifyOfPropertyChange(() => Locale);
                foreach (var item in Snapshot())
                {
                    item.Refresh();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Replaces the list. Notifications not seen before are reported as received.
        /// </summary>
        public void SetNotifications(IEnumerable<NotificationDTO> notifications)
        {
            var incoming = (notifications ?? Enumerable.Empty<NotificationDTO>())
                .OrderByDescending(x => x.CreatedAt)
                .ToList();

            Execute.OnUIThread(() =>
            {
                lock (_sync)
                {
                    Notifications.Clear();
                    Notifications.AddRange(incoming.Select(x => new NotificationItemViewModel(x, this)));
                }
            });

            foreach (var notification in incoming)
            {
                ReportIfNew(notification);
            }
            UpdateUnreadCount();
        }

        /// <summary>
        /// A button of the notification: it becomes read and the handler runs the action. A
        /// "dismiss" button also takes it off the list. Nothing happens without a button.
        /// </summary>
        public void Click(NotificationItemViewModel item, ClickToActionDTO cta)
        {
            if (item?.Notification == null || cta == null)
            {
                return;
            }

            item.IsRead = true;
            if (cta.Action == DismissAction)
            {
                Remove(item);
            }
            else
            {
                UpdateUnreadCount();
            }

            LifecycleHandler?.OnActionPerformed(NotificationActionType.Click, item.Notification, cta);
        }

        /// <summary>
        /// Takes the notification off the list; the handler marks it read and deletes it.
        /// </summary>
        public void Dismiss(NotificationItemViewModel item)
        {
            if (item?.Notification == null)
            {
                return;
            }

            Remove(item);
            LifecycleHandler?.OnActionPerformed(NotificationActionType.Dismiss, item.Notification, null);
        }

        /// <summary>
        /// A copy of the list that can be read on any thread.
        /// </summary>
        public List<NotificationItemViewModel> Snapshot()
        {
            lock (_sync)
            {
                return Notifications.ToList();
            }
        }

        private void Remove(NotificationItemViewModel item)
        {
            Execute.OnUIThread(() =>
            {
                lock (_sync)
                {
                    Notifications.Remove(item);
                }
            });
            UpdateUnreadCount();
        }

        private void ReportIfNew(NotificationDTO notification)
        {
            bool isNew;
            lock (_sync)
            {
                isNew = _receivedIds.Add(notification.Id);
            }
            if (isNew)
            {
                LifecycleHandler?.OnNotificationReceived(notification);
            }
        }

        /// <summary>
        /// Recounts the unread ones and tells the handler when the number changed.
        /// </summary>
        private void UpdateUnreadCount()
        {
            var count = Snapshot().Count(x => !x.IsRead);
            if (count != UnreadCount)
            {
                UnreadCount = count;
                LifecycleHandler?.OnReadCountChanged(count);
            }
        }

        #endregion Methods
    }
}
