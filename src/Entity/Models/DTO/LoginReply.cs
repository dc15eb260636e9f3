/*
 * A login reply pairing a ReplyHeader with its LoginBody.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class LoginReply
    {
        public LoginBody body { get; set; }

        public ReplyHeader header { get; set; }
    }
}
