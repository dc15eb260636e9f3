/*
 * AddonPurchaseEngine sends these names to the store through ToString, so renaming one changes the
 * request.
 */
namespace PelvaTec.Entity.Models.DTO
{
    public enum AddonType
    {
        dedicated_ip,
        port_forwarding,
        purekeep
    }
}
