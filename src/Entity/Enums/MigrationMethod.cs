/*
 * Two migration methods; the zero default is fa_already_logged_in, not not_applicable.
 */
namespace PelvaTec.Entity.Enums
{
    public enum MigrationMethod
    {
        fa_already_logged_in,
        not_applicable
    }
}
