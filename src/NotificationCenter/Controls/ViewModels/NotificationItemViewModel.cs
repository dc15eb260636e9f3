/*
 * Wraps one NotificationDTO for the centre's list and reads its texts through the owning
 * NotificationViewModel's Locale, so a language change only needs Refresh. Button and dismiss
 * calls go back to the owner, which updates the list and the unread count and informs its handler.
 * The read flag is cached here and written through to the DTO.
 */
using Caliburn.Micro;
using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Controls.ViewModels
{
    /// <summary>
    /// One notification in the centre's list: its texts in the centre's language, its read state
    /// and its buttons.
    /// </summary>
    public class NotificationItemViewModel : PropertyChangedBase
    {
        #region Fields

        private readonly NotificationViewModel _owner;
        private NotificationDTO _notification;
        private bool _isRead;

        #endregion Fields

        #region Constructor

        public NotificationItemViewModel(NotificationDTO notification, NotificationViewModel owner)
        {
            _owner = owner;
            Notification = notification;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Setting it takes the read state from the notification and refreshes every text.
        /// </summary>
        public NotificationDTO Notification
        {
            get { return _notification; }
            set
            {
                _notification = value;
                // A null notification gives a read state of false.
                _isRead = value?.IsRead ?? false;
                // Refresh raises change notification for every property, so Title and the other
                // texts are re-read from the new DTO.
                Refresh();
            }
        }

        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                _isRead = value;
                if (_notification != null)
                {
                    // Written through so the DTO itself carries the new read state as well.
                    _notification.IsRead = value;
                }
                NotifyOfPropertyChange(() => IsRead);
            }
        }

        /// <summary>
        /// Null when the notification or its Title is missing; without an owner the locale passed
        /// to Get is null.
        /// </summary>
        public string Title => Notification?.Title?.Get(_owner?.Locale);

        public string Description => Notification?.Description?.Get(_owner?.Locale);

        public string PrimaryActionTitle => Notification?.CtaPrimary?.Title?.Get(_owner?.Locale);

        public string SecondaryActionTitle => Notification?.CtaSecondary?.Title?.Get(_owner?.Locale);

        #endregion Properties

        #region Methods

        public void PrimaryAction()
        {
            // A null CtaPrimary still reaches the owner, whose Click then returns without doing
            // anything.
            _owner.Click(this, Notification?.CtaPrimary);
        }

        public void SecondaryAction()
        {
            _owner.Click(this, Notification?.CtaSecondary);
        }

        public void Dismiss()
        {
            _owner.Dismiss(this);
        }

        #endregion Methods
    }
}
