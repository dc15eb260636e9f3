/*
 * Ticket status and ticket_id strings, carried as TicketReply's body.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class TicketBody
    {
        public string status { get; set; }

        public string ticket_id { get; set; }
    }
}
