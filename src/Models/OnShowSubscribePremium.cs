/*
 * Holds ShowSubscribePremiumScreen, a bool that stays false until assigned.
 */
namespace PelvaTec.App.Models
{
    public class OnShowSubscribePremium
    {
        public bool ShowSubscribePremiumScreen { get; set; }
    }
}
