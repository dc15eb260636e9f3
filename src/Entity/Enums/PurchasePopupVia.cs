/*
 * Purchase popup origins; connect is 0 and login is 1, so unset means connect.
 */
namespace PelvaTec.Entity.Enums
{
    public enum PurchasePopupVia
    {
        connect,
        login
    }
}
