/*
 * One VPN username with its status, billing and expiry data; BackgroundWorker re-selects it from
 * refreshed profiles by username, ignoring case.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public class VpnUsername
    {
        public string billing_cycle { get; set; }

        public string expiry_reason { get; set; }

        public bool is_selected { get; set; }

        public string payment_gateway { get; set; }

        public string status { get; set; }

        public string username { get; set; }
    }
}
