/*
 * A splash screen with no behaviour of its own; it only stores the event aggregator it is given.
 */
using Caliburn.Micro;

namespace PelvaTec.App.ViewModels
{
    public class SplashViewModel : Screen
    {
        private readonly IEventAggregator _events;

        public SplashViewModel(IEventAggregator eventAggregator)
        {
            _events = eventAggregator;
        }
    }
}
