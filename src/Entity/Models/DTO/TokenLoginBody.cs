/*
 * Body holding a single code string, carried by TokenLoginReply.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class TokenLoginBody
    {
        public string code { get; set; }
    }
}
