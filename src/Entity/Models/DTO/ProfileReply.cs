/*
 * A profile reply made of a ReplyHeader and a ProfileReply_body; AtomModel.Profile holds one.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class ProfileReply
    {
        public ProfileReply_body body { get; set; }

        public ReplyHeader header { get; set; }
    }
}
