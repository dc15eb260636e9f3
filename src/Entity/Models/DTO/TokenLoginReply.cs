/*
 * Reply wrapper whose only payload is a TokenLoginBody with a code.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class TokenLoginReply
    {
        public TokenLoginBody body { get; set; }
    }
}
