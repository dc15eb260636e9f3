/*
 * Base class for flyout panels. It holds the header, side and theme a flyout is shown with, and
 * raises a change notification only when a value actually changes. It also offers navigation
 * actions that publish messages on the shared event aggregator for another handler to act on.
 * Subclasses must set EventAggregator: the three login-attempt redirects use it without a null
 * check, while the locations redirect does nothing when it is unset.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;

namespace PelvaTec.App.ViewModels
{
    public abstract class FlyoutBaseViewModel : ConnectionStatus
    {
        /// <summary>
        /// Dark unless a subclass sets another theme.
        /// </summary>
        private FlyoutTheme theme = FlyoutTheme.Dark;
        private string header;
        private bool isOpen;
        private Position position;

        public IEventAggregator EventAggregator { get; set; }

        public FlyoutBaseViewModel()
        {
        }

        public string Header
        {
            get => header;
            set
            {
                if (value == header)
                    return;
                header = value;
                NotifyOfPropertyChange(() => Header);
            }
        }

        public Position Position
        {
            get => position;
            set
            {
                if (value == position)
                    return;
                position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }

        public FlyoutTheme Theme
        {
            get => theme;
            set
            {
                if (value == theme)
                    return;
                theme = value;
                NotifyOfPropertyChange(() => Theme);
            }
        }

        /// <summary>
        /// Each of the three redirects publishes one OnLoginAttemptMessage with a single flag set
        /// to true, and the receiver reads that flag to choose the screen.
        /// </summary>
        public async void RedirectToProtocol()
        {
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowProtocol = true });
        }

        public async void RedirectToSplit()
        {
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowSplitTunneling = true });
        }

        public async void RedirectToSettings()
        {
            await EventAggregator.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowSettings = true });
        }

        public void RedirectToLocationsScreen()
        {
            // Requests navigation to the country list by view-model type.
            EventAggregator?.PublishOnUIThread(new NavigateToRequest { ViewModelType = typeof(CountriesConnectViewModel) });
        }
    }
}
