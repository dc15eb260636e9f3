// Stand-in for the add-on store (a billing service that can't be had here). It never takes
// a payment: every purchase answers unpaid, unless a test itself sets AnswerPaid.
using System.Collections.Generic;

namespace Store
{
    public class PurchaseResult
    {
        public string Product { get; set; }
        public bool IsPaid { get; set; }
    }

    public static class AddonStore
    {
        /// <summary>Only a test's own call may set this.</summary>
        public static bool AnswerPaid { get; set; }

        public static List<PurchaseResult> Requests { get; } = new List<PurchaseResult>();

        public static PurchaseResult RequestPurchase(string product, string account)
        {
            var result = new PurchaseResult { Product = product, IsPaid = AnswerPaid };
            lock (Requests)
                Requests.Add(result);
            return result;
        }
    }
}
