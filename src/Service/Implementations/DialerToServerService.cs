using System;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// The account API of the back end: guest and web accounts, the VPN password, dedicated IP,
    /// free locations, referral link, device set-up links, help tickets and notifications.
    /// Every call but TokenLogin carries the session's access token; a refused session throws
    /// ForceLogoutException.
    /// </summary>
    public class DialerToServerService : IDialerToServerService
    {
        private readonly BackendClient client;
        private readonly IFactory authFactory;

        public DialerToServerService(IEventAggregator events, IFactory authFactory)
        {
            this.client = new BackendClient(events);
            this.authFactory = authFactory;
        }

        #region Sign-in

        /// <summary>
        /// Starts an anonymous session on the back end; the reply's code is exchanged for its
        /// token like a browser sign-in code.
        /// </summary>
        public Task<TokenLoginReply> TokenLogin()
        {
            return client.Post<TokenLoginReply>("api/token-login", new { client_id = authFactory.GetAuthenticationManager().ClientId }, authorized: false);
        }

        /// <summary>
        /// Creates the guest account of the current anonymous session and returns its profile.
        /// </summary>
        public Task<ProfileReply> CreateGuestAccount()
        {
            return client.Post<ProfileReply>("api/guest-accounts", new { });
        }

        public Task<ProfileReply> GetUserProfile()
        {
            return client.Get<ProfileReply>("api/profile");
        }

        /// <summary>
        /// The encrypted VPN password of one of the account's VPN usernames.
        /// </summary>
        public Task<LoginReply> GetAuthenticationKeyByUserName(string username, string uuid)
        {
            return client.Post<LoginReply>("api/vpn-users/authentication-key", new { username, uuid });
        }

        #endregion

        #region Account

        public Task<DedicatedIpReply> GetDedicatedIpInfo()
        {
            return client.Get<DedicatedIpReply>("api/dedicated-ip");
        }

        /// <summary>
        /// Ends the sessions that hold the dedicated IP on <paramref name="serverIp"/>.
        /// </summary>
        public Task<KillDedicatedIpSessionReply> KillDedicatedIpSession(string serverIp)
        {
            return client.Post<KillDedicatedIpSessionReply>("api/dedicated-ip/kill-session", new { server_ip = serverIp });
        }

        public Task<FreemiumCountriesReply> GetFreemiumCountries()
        {
            return client.Get<FreemiumCountriesReply>("api/freemium-countries");
        }

        public Task<ReferAFriendReply> GetReferAFrinedCountAndLink()
        {
            return client.Get<ReferAFriendReply>("api/refer-a-friend");
        }

        public Task<DevicesReply> GetSetupOtherDevices()
        {
            return client.Get<DevicesReply>("api/setup-devices");
        }

        /// <summary>
        /// Opens a help-desk ticket with the message, for the VPN username in use.
        /// </summary>
        public Task<TicketReply> CreateTicketInZendesk(string message)
        {
            return client.Post<TicketReply>("api/tickets", new { message, vpn_username = AtomModel.Username });
        }

        #endregion

        #region Notifications

        public Task MarkNotificationAsRead(string notificationId)
        {
            return client.SendExpectingSuccess(HttpMethod.Post, NotificationPath(notificationId) + "/read", null);
        }

        public Task DeleteNotification(string notificationId)
        {
            return client.SendExpectingSuccess(HttpMethod.Delete, NotificationPath(notificationId), null);
        }

        private static string NotificationPath(string notificationId)
        {
            return "api/notifications/" + Uri.EscapeDataString(notificationId);
        }

        #endregion
    }
}
