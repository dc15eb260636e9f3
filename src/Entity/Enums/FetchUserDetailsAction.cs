/*
 * Two user-details fetch steps; an unset value reads as access_token (0).
 */
namespace PelvaTec.Entity.Enums
{
    public enum FetchUserDetailsAction
    {
        access_token,
        user_info
    }
}
