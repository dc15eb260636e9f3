/*
 * Holds one notification id string; it stays null until set.
 */
namespace PelvaTec.App.Models
{
    public class NotificationMarkReadRequest
    {
        public string NotificationId { get; set; }
    }
}
