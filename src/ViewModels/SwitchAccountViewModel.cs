/*
 * Drives a modal for choosing among the VPN accounts held in Common. On activation it copies
 * Common.VpnUsernames into the bound list, preselects Common.SelectedVpnUsername and publishes an
 * overlay event to blur the background. Switch and Cancel write the outcome back to Common,
 * publish the event that removes the overlay and close the dialog.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System.Linq;

namespace PelvaTec.App.ViewModels
{
    public class SwitchAccountViewModel : ConnectionStatus
    {
        private IEventAggregator _events;
        private ISentryService _sentryService;
        private IMixpanelService _mixpanelService;
        private IDialerToServerService _dialerToServerService;
        private bool _canSwitch;

        private BindableCollection<VpnUsername> _vpnUsernames = new BindableCollection<VpnUsername>();
        public SwitchAccountViewModel(IEventAggregator events, ISentryService sentryService, IMixpanelService mixpanelService, IDialerToServerService dialerToServerService)
        {
            _events = events;
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _dialerToServerService = dialerToServerService;
        }

        protected override void OnActivate()
        {
            VpnUsernames = new BindableCollection<VpnUsername>(Common.VpnUsernames);
            if (Common.SelectedVpnUsername != null)
            {
                SelectAccount(Common.SelectedVpnUsername);
            }
            AddBlurBackground();

        }

        /// <summary>
        /// An async void helper: publish failures are logged through the static Sentry helper and
        /// do not reach the caller.
        /// </summary>
        async void AddBlurBackground()
        {
            try
            {
                await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = true });

            }
            catch (System.Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }

        }

        async void RemoveBlurBackground()
        {
            try
            {
                await _events.PublishOnUIThreadAsync(new OnShowOverlay() { ShowOverlayScreen = false });
            }
            catch (System.Exception ex)
            {
                PelvaTec.Service.Helper.Sentry.LoggingException(ex);
            }
        }
        protected override void OnViewLoaded(object view)
        {
        }

        public void Switch()
        {
            try
            {
                // Takes the first item flagged is_selected, or null when none is;
                // SwitchAccountCancelled false marks the result as a confirmed switch.
                Common.SelectedVpnUsername = VpnUsernames.Where(x => x.is_selected == true).FirstOrDefault();
                Common.SwitchAccountCancelled = false;
                RemoveBlurBackground();
                TryClose(true);
            }
            catch (System.Exception ex)
            {
                // The error is logged, and the dialog still removes the overlay and closes with
                // true.
                _sentryService.LoggingException(ex);
                RemoveBlurBackground();
                TryClose(true);
            }
        }

        public void Cancel()
        {
            // Lets callers tell a cancel from a switch; Common.SelectedVpnUsername is left
            // unchanged.
            Common.SwitchAccountCancelled = true;
            RemoveBlurBackground();
            TryClose(false);
        }

        /// <summary>
        /// Set to true by SelectAccount when a username matches; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool CanSwitch
        {
            get { return _canSwitch; }
            set { _canSwitch = value; NotifyOfPropertyChange(() => CanSwitch); }
        }

        public BindableCollection<VpnUsername> VpnUsernames
        {
            get { return _vpnUsernames; }
            set { _vpnUsernames = value; NotifyOfPropertyChange(() => VpnUsernames); }
        }

        /// <summary>
        /// Matches by username string: the matching entry gets is_selected true and every other
        /// entry false. The list is then rebuilt from Common.VpnUsernames, which raises the
        /// VpnUsernames notification for the bound view.
        /// </summary>
        public void SelectAccount(VpnUsername vpnUserName)
        {
            foreach (var vpnUserNameItem in VpnUsernames)
            {
                if (vpnUserNameItem.username == vpnUserName.username)
                {
                    vpnUserNameItem.is_selected = true;
                    CanSwitch = true;
                }
                else
                    vpnUserNameItem.is_selected = false;
            }

            VpnUsernames = new BindableCollection<VpnUsername>(Common.VpnUsernames);
        }
    }
}
