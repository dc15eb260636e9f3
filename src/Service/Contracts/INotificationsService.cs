/*
 * Paired Initialize and Deinitialize calls; the event carries the unread notification count.
 */
namespace PelvaTec.Service.Contracts
{
    public interface INotificationsService
    {
        void Deinitialize();
        void Initialize();
        event System.Action<int> NotificationsUnreadCountChanged;
    }
}
