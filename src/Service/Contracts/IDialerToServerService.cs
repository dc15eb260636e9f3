/*
 * The account API that DialerToServerService implements over BackendClient; the two notification
 * calls return a bare Task that fails unless the back end answers with success, and the rest
 * return the deserialized reply.
 */
using System.Threading.Tasks;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Service.Contracts
{
    public interface IDialerToServerService
    {
        Task<ProfileReply> CreateGuestAccount();
        Task<TicketReply> CreateTicketInZendesk(string message);
        Task DeleteNotification(string notificationId);
        Task<LoginReply> GetAuthenticationKeyByUserName(string username, string uuid);
        Task<DedicatedIpReply> GetDedicatedIpInfo();
        Task<FreemiumCountriesReply> GetFreemiumCountries();
        Task<ReferAFriendReply> GetReferAFrinedCountAndLink();
        Task<DevicesReply> GetSetupOtherDevices();
        Task<ProfileReply> GetUserProfile();
        Task<KillDedicatedIpSessionReply> KillDedicatedIpSession(string serverIp);
        Task MarkNotificationAsRead(string notificationId);
        /// <summary>
        /// The only call here sent without the session's access token.
        /// </summary>
        Task<TokenLoginReply> TokenLogin();
    }
}
