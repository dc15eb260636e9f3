/*
 * Carries an AddonType; when unset it holds that type's default value.
 */
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.App.Models
{
    public class OnPurchaseAddon
    {
        public AddonType AddonType { get; set; }
    }
}
