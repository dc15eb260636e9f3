/*
 * Three login routes; an unset value reads as code (0).
 */
namespace PelvaTec.Entity.Enums
{
    public enum LoginVia
    {
        code,
        login_form,
        skip_login
    }
}
