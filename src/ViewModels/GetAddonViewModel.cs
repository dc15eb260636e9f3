/*
 * A closable add-on dialog screen. It has one bindable flag for the close button and a Cancel
 * action that asks for the dialog to close.
 */
using Caliburn.Micro;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.ViewModels
{
    public class GetAddonViewModel : Screen
    {
        private bool _enableCloseButton;
        public bool EnableCloseButton
        {
            get
            {
                return this._enableCloseButton;
            }
            set
            {
                this._enableCloseButton = value;
                NotifyOfPropertyChange(() => EnableCloseButton);
            }
        }
        public GetAddonViewModel()
        {

        }

        public void Cancel()
        {
            // TryClose asks the window manager to close the dialog; a close guard may refuse the
            // request.
            this.TryClose();
        }
    }
}
