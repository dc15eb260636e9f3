namespace NotificationCenter.Infrastructure.Models
{
    public class NotificationDTO
    {
        public ClickToActionDTO CtaPrimary { get; set; }

        public ClickToActionDTO CtaSecondary { get; set; }

        public LocalizedText Description { get; set; }

        public string Id { get; set; }

        public LocalizedText Title { get; set; }
    }
}
