/*
 * A reply that carries only a ReplyHeader, with no body to read.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class KillDedicatedIpSessionReply
    {
        public ReplyHeader header { get; set; }
    }
}
