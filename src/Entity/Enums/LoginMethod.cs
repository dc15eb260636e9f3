/*
 * Five login method names; an unset value reads as Email (0).
 */
namespace PelvaTec.Entity.Enums
{
    public enum LoginMethod
    {
        Email,
        Fusion,
        Id,
        Password,
        Secret
    }
}
