using NotificationCenter.Infrastructure.Models;

namespace NotificationCenter.Controls.ViewModels
{
    public class NotificationItemViewModel
    {
        public NotificationDTO Notification { get; set; }
    }
}
