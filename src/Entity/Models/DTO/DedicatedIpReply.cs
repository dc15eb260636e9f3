/*
 * A dedicated IP reply with header and body; AtomModel.dedicatedIP holds one.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class DedicatedIpReply
    {
        public DedicatedIpBody body { get; set; }

        public ReplyHeader header { get; set; }
    }
}
