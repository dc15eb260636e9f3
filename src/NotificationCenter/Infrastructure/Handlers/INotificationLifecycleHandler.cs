namespace NotificationCenter.Infrastructure.Handlers
{
    public interface INotificationLifecycleHandler
    {

    }
}
