/*
 * The token and refreshToken strings of a migration token reply.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class MigrationTokenBody
    {
        public string refreshToken { get; set; }

        public string token { get; set; }
    }
}
