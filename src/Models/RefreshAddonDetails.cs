/*
 * Holds one AddonType, the same shape as OnPurchaseAddon's single property.
 */
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.App.Models
{
    public class RefreshAddonDetails
    {
        public AddonType AddonType { get; set; }
    }
}
