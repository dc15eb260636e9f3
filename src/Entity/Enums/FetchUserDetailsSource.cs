/*
 * Six fetch sources; the zero default is already_logged_in, not not_applicable.
 */
namespace PelvaTec.Entity.Enums
{
    public enum FetchUserDetailsSource
    {
        already_logged_in,
        code,
        login_form,
        not_applicable,
        skip_login,
        swap_token
    }
}
