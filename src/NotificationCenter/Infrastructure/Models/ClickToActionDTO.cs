using PelvaTec.Entity.Enums;

namespace NotificationCenter.Infrastructure.Models
{
    public class ClickToActionDTO
    {
        public object Action { get; set; }

        public string Destination { get; set; }

        public LocalizedText Title { get; set; }
    }
}
