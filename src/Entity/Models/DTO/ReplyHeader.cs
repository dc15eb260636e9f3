/*
 * Header with a message text and an integer response code, carried by TicketReply.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class ReplyHeader
    {
        public string message { get; set; }

        public int response_code { get; set; }
    }
}
