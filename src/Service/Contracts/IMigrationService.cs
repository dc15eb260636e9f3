/*
 * Exchanges a username and password for a MigrationTokenReply, asynchronously.
 */
using System.Threading.Tasks;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Service.Contracts
{
    public interface IMigrationService
    {
        Task<MigrationTokenReply> GetTokenAfterMigration(string username, string password);
    }
}
