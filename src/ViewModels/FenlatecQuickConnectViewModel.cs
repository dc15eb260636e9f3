/*
 * Maps the quick-connect controls onto the inherited Connect, Cancel and Disconnect calls, using
 * the shared ConnectionStatus flags to choose among them. ConnectButton acts as a three-way
 * toggle. FastConnection only ever starts a connection. The constructor forwards all services to
 * QuickConnectViewModel.
 */
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.ViewModels
{
    public class FenlatecQuickConnectViewModel : QuickConnectViewModel
    {
        #region Constructor

        public FenlatecQuickConnectViewModel(
            IDialerToServerService dialerToServerService,
            IAtomService atomService,
            ISentryService sentryService,
            IMixpanelService mixpanelService,
            Caliburn.Micro.IEventAggregator events,
            CountriesConnectViewModel countriesConnectViewModel, ConnectionStatusViewModel connectionStatusViewModel,
            UpdateViewModel updateViewModel,
            IPortForwardingDetailsService pfDetailsService,
            IDashboardNotificationsService dashboardNotifications) : base(dialerToServerService, atomService, sentryService, mixpanelService, events, countriesConnectViewModel, connectionStatusViewModel,updateViewModel,pfDetailsService, dashboardNotifications)
        {
            
        }

        #endregion Constructor

        #region Methods

        public void ConnectButton()
        {
            // The order of checks matters: disconnected means connect, connecting means cancel,
            // and any other state falls through to Disconnect.
            if (PelvaTec.App.Models.ConnectionStatus.IsDisconnected)
            {
                Connect(false);
                return;
            }
            if (PelvaTec.App.Models.ConnectionStatus.IsConnecting)
            {
                Cancel();
                return;
            }
            Disconnect();

        }

        /// <summary>
        /// Does nothing unless the status is disconnected, so repeated clicks while connecting or
        /// connected have no effect.
        /// </summary>
        public void FastConnection()
        {
            if (PelvaTec.App.Models.ConnectionStatus.IsDisconnected)
            {
                Connect(false);
            }
        }
        #endregion Methods
    }
}
