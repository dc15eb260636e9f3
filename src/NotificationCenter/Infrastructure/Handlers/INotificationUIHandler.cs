namespace NotificationCenter.Infrastructure.Handlers
{
    public interface INotificationUIHandler
    {

    }
}
