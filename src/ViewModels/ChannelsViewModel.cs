/*
 * Backs the streaming screen, listing channels from the shared AtomModel.Channels filtered by a
 * case-insensitive name match. Changing Filter, activating the screen and loading its view all
 * rebuild Channels from that shared list. Connect requests are passed on to
 * CountriesConnectViewModel. ShowAccountDialog shows an account-expired message, records an
 * analytics event, and can ask other screens to switch accounts through the event aggregator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using VpnHelper = PelvaTec.Core.VpnHelper;
using PelvaTec.Core;

namespace PelvaTec.App.ViewModels
{
    public class ChannelsViewModel : ConnectionStatus
    {
        private IAtomService _atomService;
        private ISentryService _sentryService;
        private IEventAggregator _events;

        private IMixpanelService _mixpanelService;
        private PelvaTec.Core.Interfaces.ILogger logger;


        /// <summary>
        /// SearchChannel replaces this collection with a new one rather than changing its items, so
        /// views rebind through the Channels setter.
        /// </summary>
        private BindableCollection<ChannelModel> _channels = new BindableCollection<ChannelModel>();
        private BindableCollection<ChannelModel> _channelsRecent = new BindableCollection<ChannelModel>();

        public BindableCollection<ChannelModel> Channels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                NotifyOfPropertyChange(() => Channels);
            }
        }
        public BindableCollection<ChannelModel> ChannelsRecent
        {
            get { return _channelsRecent; }
            set
            {
                _channelsRecent = value;
                NotifyOfPropertyChange(() => ChannelsRecent);
            }
        }

        private CountriesConnectViewModel _countriesConnectViewModel;

        /// <summary>
        /// Starts empty so SearchChannel can read its length before any input, and an empty filter
        /// means every channel is shown.
        /// </summary>
        private string filter = "";

        private CountryModel _selectedChannel;
        public CountryModel SelectedChannel
        {
            get
            {
                return _selectedChannel;
            }
            set
            {
                _selectedChannel = value;
                NotifyOfPropertyChange(() => SelectedChannel);

            }
        }


        public string Filter
        {
            get => filter;
            set
            {
                // Setting the same text again does nothing: no search and no change notifications.
                if (value != filter)
                {
                    filter = value;
                    SearchChannel();
                    NotifyOfPropertyChange(() => Channels);
                    NotifyOfPropertyChange(() => Filter);
                }
            }
        }

        public ChannelsViewModel(CountriesConnectViewModel countriesConnectViewModel, IAtomService atomService,
            ISentryService sentryService,
            IEventAggregator events, IMixpanelService mixpanelService, PelvaTec.Core.Interfaces.ILogger logger)
        {
            // Any exception is swallowed, so a failure partway leaves the later fields unassigned
            // without any error being raised.
            try
            {
                // DisplayName holds an icon path and DisplayItemName the menu label, both used for
                // this screen's menu entry.
                DisplayName = "/assets/hamburger/ic_menu_channel.png";
                DisplayItemName = "STREAMING";
                AutomationId = "ic_streaming_menu";
                _atomService = atomService;
                _sentryService = sentryService;
                _events = events;
                _events.Subscribe(this);

                _mixpanelService = mixpanelService;
                this.logger = logger;
                _countriesConnectViewModel = countriesConnectViewModel;

            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void SearchChannel()
        {
            if (Filter.Length > 0)
            {
                // Both sides are lowercased, so the filter "FLIX" matches a channel named
                // "Netflix" because "netflix" contains "flix".
                Channels = new BindableCollection<ChannelModel>(AtomModel.Channels.Where(x => x.Name.ToLower().Contains(Filter.ToLower())));
            }
            else
            {
                // With no filter, all channels are copied into a new collection, so later changes
                // to AtomModel.Channels show up only on the next search.
                Channels = new BindableCollection<ChannelModel>(AtomModel.Channels);

            }
        }

        protected override void OnActivate()
        {
            // Rebuilding on each activation picks up the current AtomModel.Channels list along
            // with the current filter.
            SearchChannel();
            base.OnActivate();
        }

        protected override void OnViewLoaded(object view)
        {
            // When the old filter was not empty, the setter already runs a search. The explicit
            // call below covers an already-empty filter, which the setter's equality check skips.
            Filter = "";
            SearchChannel();
            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Nothing is awaited, so this runs to completion synchronously, passing the deep-link flag
        /// through unchanged.
        /// </summary>
        public async void ConnectChannel(ChannelModel channel, bool IsDeeplink = false)
        {
            _countriesConnectViewModel.ConnectChannel(channel, IsDeeplink);
        }

        private void ShowAccountDialog(string message)
        {
            // This starting value is always replaced by the response of whichever expiry message
            // is shown.
            MessageBoxResponse messageBoxResponse = MessageBoxResponse.Primary;
            if (Common.IsElteNia)
            {
                messageBoxResponse = ShowGigaNewsAccountExpiredMessage(message);
            }
            else
            {
                messageBoxResponse = ShowAccountExpiredMessage(message);
            }

            var mixPanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixPanelProperties.Add("via", "connect");

            // Billing cycle and payment gateway are added only when a VPN user is selected and the
            // value is not empty.
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
            {
                mixPanelProperties.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
            }

            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
            {
                mixPanelProperties.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
            }

            // The event is sent whichever button was pressed; only the secondary response goes on
            // to request an account switch.
            _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, Entity.Models.AtomModel.HostingID, mixPanelProperties);
            if (messageBoxResponse == MessageBoxResponse.Secondary)
            {
                _events.PublishOnUIThread(new OnShowSwitchAccountRequest());
            }
        }
    }
}
