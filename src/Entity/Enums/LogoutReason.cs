/*
 * Two logout reasons; an unset value reads as migration_consent_popup (0).
 */
namespace PelvaTec.Entity.Enums
{
    public enum LogoutReason
    {
        migration_consent_popup,
        profile
    }
}
