using Newtonsoft.Json;

namespace PelvaTec.Entity.Models.DTO
{
    public class ReferAFriendBody
    {
        /// <summary>The same field as ProfileReply's ReferralLink.</summary>
        [JsonProperty("ReferralLink")]
        public string ReferalLink { get; set; }
    }
}
