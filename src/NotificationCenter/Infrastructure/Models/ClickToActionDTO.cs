namespace NotificationCenter.Infrastructure.Models
{
    /// <summary>
    /// A notification's button: what it does and where to.
    /// </summary>
    public class ClickToActionDTO
    {
        /// <summary>
        /// One of "open-url", "open-screen", "open-member-area", "quick-connect" or "dismiss"
        /// (see NotificationLifecycleHandler).
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// The URL, screen name or members-area page the action opens; unused by quick connect and
        /// dismiss.
        /// </summary>
        public string Destination { get; set; }

        public LocalizedText Title { get; set; }
    }
}
