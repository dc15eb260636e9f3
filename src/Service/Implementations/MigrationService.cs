using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.Core.Interfaces;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// Swaps the credentials of the sign-in used before OAuth2 (saved username and password)
    /// for a token pair.
    /// </summary>
    public class MigrationService : IMigrationService
    {
        private readonly BackendClient client;
        private readonly IFactory authFactory;

        public MigrationService(IEventAggregator events, IFactory authFactory)
        {
            this.client = new BackendClient(events);
            this.authFactory = authFactory;
        }

        /// <summary>
        /// Null body when the back end does not accept the credentials.
        /// </summary>
        public Task<MigrationTokenReply> GetTokenAfterMigration(string username, string password)
        {
            return client.Post<MigrationTokenReply>("api/migration/token", new
            {
                username,
                password,
                client_id = authFactory.GetAuthenticationManager().ClientId
            }, authorized: false);
        }
    }
}
