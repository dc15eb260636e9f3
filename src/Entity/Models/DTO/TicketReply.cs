/*
 * Reply holding a TicketBody as body and a ReplyHeader as header.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class TicketReply
    {
        public TicketBody body { get; set; }

        public ReplyHeader header { get; set; }
    }
}
