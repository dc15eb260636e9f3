/*
 * A dedicated IP's country ISO code, host and address, all as strings.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class DedicatedIpDetail
    {
        public string country_iso { get; set; }

        public string host { get; set; }

        public string ip { get; set; }
    }
}
