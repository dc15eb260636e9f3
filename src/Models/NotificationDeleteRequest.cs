/*
 * Holds one notification id string, which is null until assigned.
 */
namespace PelvaTec.App.Models
{
    public class NotificationDeleteRequest
    {
        public string NotificationId { get; set; }
    }
}
