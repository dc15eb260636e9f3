/*
 * Reply wrapper whose body is a ReferAFriendBody holding the referral link.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class ReferAFriendReply
    {
        public ReferAFriendBody body { get; set; }
    }
}
