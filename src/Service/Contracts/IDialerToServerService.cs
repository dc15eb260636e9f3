using System.Threading.Tasks;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Service.Contracts
{
    public interface IDialerToServerService
    {
        Task<ProfileReply> CreateGuestAccount();
        Task<TicketReply> CreateTicketInZendesk(string p0);
        Task DeleteNotification(string p0);
        Task<LoginReply> GetAuthenticationKeyByUserName(string p0, object p1);
        Task<DedicatedIpReply> GetDedicatedIpInfo();
        Task<FreemiumCountriesReply> GetFreemiumCountries();
        Task<ReferAFriendReply> GetReferAFrinedCountAndLink();
        Task<DevicesReply> GetSetupOtherDevices();
        Task<ProfileReply> GetUserProfile();
        Task<KillDedicatedIpSessionReply> KillDedicatedIpSession(string p0);
        Task MarkNotificationAsRead(string p0);
        Task<TokenLoginReply> TokenLogin();
    }
}
