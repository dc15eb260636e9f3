/*
 * NotAvailable is 0, so an unset status reads as not available.
 */
namespace PelvaTec.Entity.Enums
{
    public enum PortForwardingDetailsStatus
    {
        NotAvailable,
        Available
    }
}
