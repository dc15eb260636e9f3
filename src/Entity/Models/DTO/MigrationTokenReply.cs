/*
 * A migration token reply that has only a body and no header.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class MigrationTokenReply
    {
        public MigrationTokenBody body { get; set; }
    }
}
