/*
 * Declares no members; DashboardNotificationsService implements it as an empty class.
 */
namespace PelvaTec.Service.Contracts
{
    public interface IDashboardNotificationsService
    {

    }
}
