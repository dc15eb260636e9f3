/*
 * Exposes one static event aggregator that every user of the class shares.
 */
namespace PelvaTec.App.UserControls
{
    public class MessageBoxExtendedVerticalButton
    {
        public static Caliburn.Micro.IEventAggregator EventAggregator { get; set; }
    }
}
