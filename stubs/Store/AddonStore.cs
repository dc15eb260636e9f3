// Stand-in for the add-on store (a billing service that can't be had here). It never takes
// a payment: every purchase answers unpaid, unless a test itself sets AnswerPaid.
namespace Store
{
    public class PurchaseResult
    {
        public bool IsPaid { get; set; }
    }

    public static class AddonStore
    {
        /// <summary>Only a test's own call may set this.</summary>
        public static bool AnswerPaid { get; set; }

        public static PurchaseResult RequestPurchase(string product)
        {
            return new PurchaseResult { IsPaid = AnswerPaid };
        }
    }
}
