using System;
using PelvaTec.App.Models;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.ViewModels
{
    public class QuickConnectViewModel : PelvaTec.App.Models.ConnectionStatus
    {
        public QuickConnectViewModel(IDialerToServerService dialerToServerService, IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService, Caliburn.Micro.IEventAggregator events, CountriesConnectViewModel countriesConnectViewModel, PelvaTec.App.ViewModels.ConnectionStatusViewModel connectionStatusViewModel, UpdateViewModel updateViewModel, IPortForwardingDetailsService pfDetailsService, IDashboardNotificationsService dashboardNotifications)
        {
        }

        public void Cancel()
        {
            throw new NotImplementedException(); // GEN
        }

        public void Connect(bool p0)
        {
            throw new NotImplementedException(); // GEN
        }

        public void Disconnect()
        {
            throw new NotImplementedException(); // GEN
        }

        public MessageBoxResponse ShowElteNiaAccountExpiredMessage(string p0)
        {
            throw new NotImplementedException(); // GEN
        }
    }
}
