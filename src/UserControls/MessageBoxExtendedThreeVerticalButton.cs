/*
 * Holds one static event aggregator, set from outside and shared by all callers.
 */
namespace PelvaTec.App.UserControls
{
    public class MessageBoxExtendedThreeVerticalButton
    {
        public static Caliburn.Micro.IEventAggregator EventAggregator { get; set; }
    }
}
