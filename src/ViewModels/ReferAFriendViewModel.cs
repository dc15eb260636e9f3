/*
 * Runs the refer-a-friend screen. Activation records the previous tab for analytics, marks this
 * tab as active and publishes a cleared error message. The email and copy actions each send a
 * share-click event and get the referral link through GetLink, then either open a mail draft or
 * copy the link to the clipboard. Copying shows a "link copied" notice that a timer hides after
 * 800 milliseconds. Before each event fires, its screen-specific properties are merged into the
 * general property set.
 */
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using PelvaTec.App.Extension;
using PelvaTec.Entity.Enums;
using Newtonsoft.Json;
using PelvaTec.Service.Helper;
using PelvaTec.Service.Contracts;
using PelvaTec.Entity.Models;
using PelvaTec.Service;

namespace PelvaTec.App.ViewModels
{
    public class ReferAFriendViewModel : ConnectionStatus
    {
        readonly ISentryService _sentryService;
        private readonly IEventAggregator _events;
        IMixpanelService _mixpanelService;
        readonly IDialerToServerService _dialerToServerService;

        /// <summary>
        /// Recreated on each copy, so repeated clicks restart the 800 ms countdown.
        /// </summary>
        private Timer LinkCopiedNotifTimer;

        private bool _ShowLinkCopied;
        /// <summary>
        /// Holds the tab name saved before this screen becomes active; it is read when the
        /// view-event properties are built.
        /// </summary>
        private string _lastActiveTab;

        public bool ShowLinkCopied
        {
            get { return _ShowLinkCopied; }

            set
            {
                _ShowLinkCopied = value;
                NotifyOfPropertyChange(() => this.ShowLinkCopied);
            }
        }

        public ReferAFriendViewModel(IEventAggregator events, ISentryService sentryService, IMixpanelService mixpanelService,
            IDialerToServerService dialerToServerService)
        {
            DisplayName = "/assets/hamburger/ic_menu_gift.png";
            DisplayItemName = "REFER A FRIEND";
            this.AutomationId = "ic_referfriend_menu";
            _sentryService = sentryService;
            _events = events;
            _mixpanelService = mixpanelService;
            _dialerToServerService = dialerToServerService;
        }

        protected override async void OnActivate()
        {
            // This must be read before ActiveTab is overwritten on the next line; otherwise the
            // event would name this screen as its own source.
            _lastActiveTab = AtomModel.ActiveTab.ToString();
            AtomModel.ActiveTab = TabScreen.Refer_Friend;
            var props = GetMixpanelPropertiesForReferAFriendView();
            this.SendMixpanelEvent(MixpanelEvents.app_view_refer_a_friend, props); 
            // Set only after the view event is built. If the flag was false at that point, the
            // view event is tagged as a popup from the session rating policy; from here on it is
            // true.
            Common.IsInitiatedByUser = true;

            this.ShowLinkCopied = false;
            await this._events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
        }

        public async void SendEmail()
        {
            try
            {
                var shareButtonProperties = this.GetShareButtonMixpanelProperties();
                this.SendMixpanelEvent(MixpanelEvents.app_click_refer_a_friend, shareButtonProperties); 
                var mailSubject = Properties.Resources.ReferAFriendEmailSubject;
                // %0D%0A is an encoded line break between the text and the link. The link is
                // escaped so it survives in the mailto body, and a null link becomes empty.
                var email = string.Format("{0}%0D%0A{1}", Properties.Resources.ReferAFriendEmailContent, Uri.EscapeDataString(await GetLink() ?? string.Empty));
                // A mailto URI opens the default mail client with no recipient filled in.
                Process.Start("mailto:?subject=" + mailSubject + " &body=" + email);
            }
            catch (Exception e)
            {
                _sentryService.LoggingException(e);
            }
        }

        public async void CopyLinkButton()
        {
            try
            {
                var shareButtonProperties = this.GetShareButtonMixpanelProperties();
                this.SendMixpanelEvent(MixpanelEvents.app_click_refer_a_friend, shareButtonProperties); 
                // Clipboard.SetText throws on a null link; the catch then reports the error and
                // the notice is not shown.
                Clipboard.SetText(await GetLink());
                this.ShowLinkCopied = true;

                this.InitializeLinkCopiedNotifTimer();
            }
            catch (Exception e)
            {
                _sentryService.LoggingException(e);
            }
        }

        /// <summary>
        /// Uses the cached link first. Otherwise it fetches from the server and stores the result
        /// on the profile, when there is one, so later calls skip the request. Returns empty on an
        /// exception; the result may also be null or empty.
        /// </summary>
        private async Task<string> GetLink()
        {
            try
            {
                var link = Common.GetReferAFriendLink();

                if (string.IsNullOrEmpty(link))
                {
                    // Either the reply or its body may be null, and both cases leave link null.
                    link = (await _dialerToServerService.GetReferAFrinedCountAndLink())?.body?.ReferalLink;
                    if (!string.IsNullOrEmpty(link) && AtomModel.Profile?.body != null)
                    {
                        AtomModel.Profile.body.ReferralLink = link;
                    }
                }

                return link;
            }
            catch (Exception e)
            {
                _sentryService.LoggingException(e);
            }

            // Reached only after an exception.
            return string.Empty;
        }

        private void InitializeLinkCopiedNotifTimer()
        {
            // Disposing the previous timer keeps it from firing for an earlier copy.
            this.LinkCopiedNotifTimer?.Dispose();
            this.LinkCopiedNotifTimer = new Timer(800);
            this.LinkCopiedNotifTimer.Elapsed += LinkCopiedNotifTimer_Elapsed;
            // AutoReset is true, but the handler stops the timer on its first tick, so it fires
            // only once.
            this.LinkCopiedNotifTimer.AutoReset = true;
            this.LinkCopiedNotifTimer.Start();
        }

        private void LinkCopiedNotifTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.ShowLinkCopied = false;
            this.LinkCopiedNotifTimer.Stop();
        }
        private Dictionary<string, object> GetShareButtonMixpanelProperties()
        {
            var mixpanelProperties = new Dictionary<string, object>();
            mixpanelProperties.Add("selected_interface_screen", "Refer a friend");
            mixpanelProperties.Add("selected_interface", "Share button");
            mixpanelProperties.Add("initiated_by", "User");
            return mixpanelProperties;
        }

        private Dictionary<string, object> GetMixpanelPropertiesForReferAFriendView()
        {
            var mixpanelProperties = new Dictionary<string, object>();

            // The quick-connect tab is reported as "Dashboard", and the renamed value is stored
            // back into the field.
            if (_lastActiveTab?.ToLower() == "quickconnect")
            {
                _lastActiveTab = "Dashboard";
            }

            mixpanelProperties.Add("selected_interface_screen", _lastActiveTab);

            if (Common.IsInitiatedByUser)
            {
                mixpanelProperties.Add("selected_interface", "Menu button");
                mixpanelProperties.Add("initiated_by", "User");
            }
            else
            {
                mixpanelProperties.Add("selected_interface", "Popup");
                mixpanelProperties.Add("initiated_by", "Session rating policy");
            }
            return mixpanelProperties;
        }

        /// <summary>
        /// The screen-specific properties are added to a fresh general set; a key that already
        /// exists in the general set makes Dictionary.Add throw.
        /// </summary>
        private void SendMixpanelEvent(string eventName, Dictionary<string, object> mixpanelProperties = null)
        {
            var generalMixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            if (mixpanelProperties != null)
            {
                foreach (var item in mixpanelProperties)
                {
                    generalMixpanelProperties.Add(item.Key, item.Value);
                }
            }

            this._mixpanelService.FireEvent(eventName, AtomModel.HostingID, generalMixpanelProperties);
        }
    }
}
