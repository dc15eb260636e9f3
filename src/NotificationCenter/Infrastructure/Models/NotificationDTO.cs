using System;

namespace NotificationCenter.Infrastructure.Models
{
    /// <summary>
    /// One in-app notification as the back end sends it.
    /// </summary>
    public class NotificationDTO
    {
        public string Id { get; set; }

        public LocalizedText Title { get; set; }

        public LocalizedText Description { get; set; }

        /// <summary>
        /// The main button; null when the notification has none.
        /// </summary>
        public ClickToActionDTO CtaPrimary { get; set; }

        /// <summary>
        /// The second button; null when the notification has none.
        /// </summary>
        public ClickToActionDTO CtaSecondary { get; set; }

        public bool IsRead { get; set; }

        /// <summary>
        /// When the notification was sent; the centre lists the newest first.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
}
