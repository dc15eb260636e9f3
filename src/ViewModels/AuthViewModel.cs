/*
 * Gives the sign-in screen three button actions, each handing off to a sign-in routine of the base
 * authentication view model. Sign-in and create-account use the same FusionAuthLogin call with the
 * signup flag off or on, and skip starts a free-account sign-in. The constructor only passes its
 * dependencies to the base.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.Core;
using PelvaTec.Service.Contracts;
using PelvaTec.App.Implementation;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Helper;
using PelvaTec.Service;

namespace PelvaTec.App.ViewModels
{
    public class AuthViewModel : AuthenticationViewModel
    {
        public AuthViewModel(IEventAggregator events, IDialerToServerService dialerToServerService,
            IAtomService atomService, ISentryService sentryService, IMixpanelService mixpanelService,
            UpdateViewModel updateViewModel, Helper.BackgroundWorker backgroundWorker, ISettingsProvider settingsProvider,
            IMigrationService migrationService, PelvaTec.Core.Interfaces.IFactory authFactory) : base(events,
             dialerToServerService, atomService, sentryService, mixpanelService, updateViewModel, backgroundWorker, settingsProvider,
            migrationService, authFactory)
        {
            // Building this screen signs nobody in: a saved session is restored by OnViewLoaded,
            // and a free-account sign-in starts from the skip button.
        }

        public void LoginButton()
        {
            FusionAuthLogin(false);
        }

        public void SkipButton()
        {
            FreemiumAccountLogin();
        }

        public void CreateAccountButton()
        {
            FusionAuthLogin(signup: true);
            // The flag is set only after FusionAuthLogin returns, so anything that reads it during
            // that call still sees the earlier value; nothing here clears it again.
            Common.IsFromSignUp = true;
        }
    }
}
