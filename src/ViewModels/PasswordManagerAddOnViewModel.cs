/*
 * A menu screen that presents the password-manager add-on. On activation it loads cached HTML in
 * the app's language into HtmlContent for display. Buying sends an analytics click, asks the
 * screen to close and publishes an OnPurchaseAddon message for the purekeep add-on; Cancel only
 * asks to close. Unlike the dedicated-IP dialog, it derives from ConnectionStatus and sets an icon
 * key and a label, so it can appear as a menu entry.
 */
using Caliburn.Micro;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Entity.Models.DTO;
using System;
using PelvaTec.App.Models;
using Newtonsoft.Json;
using PelvaTec.Entity.Models;
using PelvaTec.Service;

namespace PelvaTec.App.ViewModels
{
    public class PasswordManagerAddOnViewModel : ConnectionStatus
    {
        private string _HtmlContent;
        public string HtmlContent
        {
            get { return _HtmlContent; }
            set
            {
                _HtmlContent = value;
                NotifyOfPropertyChange(() => HtmlContent);
            }
        }

        private IEventAggregator _events;

        public IMixpanelService MixpanelService { get; }
        public ICachingService CachingService { get; }

        public PasswordManagerAddOnViewModel(IMixpanelService mixpanelService, ICachingService cachingService, IEventAggregator eventAggregator)
        {
            MixpanelService = mixpanelService;
            this.CachingService = cachingService;
            _events = eventAggregator;
            // DisplayName here is an icon key rather than an asset path like the other menu
            // screens use.
            DisplayName = "ic_password_manager";
            DisplayItemName = "PASSWORD MANAGER";
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Resolved on each activation, so the content follows the current language.
            string localizedFilename = Common.CachedFiles.GetLocalizedFilename("password-manager-addon-details", PelvaTec.Service.Helper.Common.AppLanguageLocale);

            HtmlContent = CachingService.GetContent(localizedFilename);
        }

        public void Cancel()
        {
            this.TryClose();
        }

        public async void GetPwmAddOn()
        {
            SendPwmAddonMixpanelEvent();
            this.TryClose();
            await _events.PublishOnUIThreadAsync(new OnPurchaseAddon { AddonType = AddonType.purekeep });
        }

        private void SendPwmAddonMixpanelEvent()
        {
            var mixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            // The analytics name of the add-on, "pure_keep", differs from the AddonType value used
            // in the purchase message.
            mixpanelProperties.Add("addon", "pure_keep");
            mixpanelProperties.Add("selected_interface", "Popup");
            mixpanelProperties.Add("selected_interface_screen", "PureKeep");

            this.MixpanelService.FireEvent(MixpanelEvents.app_click_addon, AtomModel.HostingID, mixpanelProperties);
        }
    }
}
