/*
 * Five login kinds; an unset value reads as FusionAuth (0).
 */
namespace PelvaTec.Entity.Enums
{
    public enum LoginType
    {
        FusionAuth,
        Guest,
        SecretKey,
        Trial,
        User
    }
}
