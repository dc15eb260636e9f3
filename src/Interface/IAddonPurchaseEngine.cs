/*
 * Purchase takes an AddonType and returns nothing to its caller.
 */
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.App.Interface
{
    public interface IAddonPurchaseEngine
    {
        void Purchase(AddonType addonType);
    }
}
