using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// Handed to the quick-connect screen; no screen calls a member of it yet.
    /// </summary>
    public class DashboardNotificationsService : IDashboardNotificationsService
    {
    }
}
