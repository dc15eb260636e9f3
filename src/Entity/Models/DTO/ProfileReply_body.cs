using System.Collections.Generic;

namespace PelvaTec.Entity.Models.DTO
{
    public class ProfileReply_body
    {
        public List<ActiveAddon> ActiveAddons { get; set; }

        public string BillingCycle { get; set; }

        public string BillingPlan { get; set; }

        public object ClientId { get; set; }

        public string ClientType { get; set; }

        public int DaysRemaining { get; set; }

        public int? DesiredOutcome { get; set; }

        public string Email { get; set; }

        public string ExpiryDate { get; set; }

        public bool GracePeriod { get; set; }

        public bool IsExpired { get; set; }

        public bool IsFreemium { get; set; }

        public bool IsMigrated { get; set; }

        public string Method { get; set; }

        public bool PasswordManager { get; set; }

        public PaymentGateway PaymentGateway { get; set; }

        public string ReferralLink { get; set; }

        public string Secret { get; set; }

        public string Status { get; set; }

        public string UserId { get; set; }

        public string Username { get; set; }

        public List<VpnUsername> VPNUsers { get; set; }
    }
}
