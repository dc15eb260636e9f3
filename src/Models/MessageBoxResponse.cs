/*
 * Three answers; Primary is 0, so it is the enum's default value.
 */
namespace PelvaTec.App.Models
{
    public enum MessageBoxResponse
    {
        Primary,
        Secondary,
        Tertiary
    }
}
