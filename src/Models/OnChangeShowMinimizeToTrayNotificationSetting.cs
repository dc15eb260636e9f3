/*
 * Wraps a single bool Value, which is false unless assigned.
 */
namespace PelvaTec.App.Models
{
    public class OnChangeShowMinimizeToTrayNotificationSetting
    {
        public bool Value { get; set; }
    }
}
