/*
 * Has a single member, VpnLink, which is also the zero default.
 */
namespace PelvaTec.Entity.Enums
{
    public enum NonTroubleshootAction
    {
        VpnLink
    }
}
