/*
 * Tells OnActionPerformed whether a button was clicked or the notification dismissed.
 */
namespace NotificationCenter.Infrastructure.Models
{
    public enum NotificationActionType
    {
        Click,
        Dismiss
    }
}
