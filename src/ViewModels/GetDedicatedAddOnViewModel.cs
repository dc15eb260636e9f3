/*
 * Shows the dedicated-IP add-on dialog. On activation it loads cached HTML for the app's current
 * language into HtmlContent for the view to render. Buying sends an analytics click, closes the
 * dialog and publishes an OnPurchaseAddon message for the dedicated-IP add-on, so another handler
 * can run the purchase; Cancel only closes the dialog.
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
    public class GetDedicatedAddOnViewModel : Screen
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

        public GetDedicatedAddOnViewModel(IMixpanelService mixpanelService, ICachingService cachingService, IEventAggregator events)
        {
            MixpanelService = mixpanelService;
            this.CachingService = cachingService;
            _events = events;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // The localized file name is resolved on each activation, so a language change shows
            // the matching content the next time the dialog opens.
            var localizedFilename = Common.CachedFiles.GetLocalizedFilename("dedicated-ip-addon-details", PelvaTec.Service.Helper.Common.AppLanguageLocale);

            HtmlContent = CachingService.GetContent(localizedFilename);
        }

        public void Cancel()
        {
            this.TryClose();
        }

        public async void GetDedicatedAddOn()
        {
            this.SendDedicatedIPAddonMixpanelEvent();
            // The dialog is asked to close before the purchase message is published.
            this.TryClose();
            await _events.PublishOnUIThreadAsync(new OnPurchaseAddon { AddonType = AddonType.dedicated_ip });
        }

        /// <summary>
        /// Uses the same properties as the details event in the connection flyout, but is sent as
        /// an add-on click.
        /// </summary>
        private void SendDedicatedIPAddonMixpanelEvent()
        {
            var mixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelProperties.Add("addon", "dedicated_ip");
            mixpanelProperties.Add("selected_interface", "connection_details");
            mixpanelProperties.Add("selected_interface_screen", "Dashboard");

            MixpanelService.FireEvent(MixpanelEvents.app_click_addon, AtomModel.HostingID, mixpanelProperties);
        }
    }
}
