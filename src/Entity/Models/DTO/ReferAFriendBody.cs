namespace PelvaTec.Entity.Models.DTO
{
    public class ReferAFriendBody
    {
        public string ReferalLink { get; set; }
    }
}
