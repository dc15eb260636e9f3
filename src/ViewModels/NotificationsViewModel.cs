/*
 * Hosts the notification-center screen in the menu. It wraps a notification-center view model,
 * passes it the app language and exposes it as the handler for the notification UI. Each
 * activation sends one analytics event with the unread count and then, on a background task, one
 * event for each loaded notification. Errors raised while starting these events are reported to
 * the error-reporting service and do not stop activation.
 */
using NotificationCenter.Controls.ViewModels;
using NotificationCenter.Infrastructure.Handlers;
using PelvaTec.App.Models;
using System.Linq;
using System.Threading.Tasks;
using PelvaTec.App.Extension;
using System;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Entity.Models;
using PelvaTec.Service;

namespace PelvaTec.App.ViewModels
{
    public class NotificationsViewModel : ConnectionStatus
    {
        #region Properties

        private DummyViewModel _NotificationCenterView;

        public NotificationsViewModel(DummyViewModel ncViewModel, IMixpanelService mixpanelService, ISentryService sentryService)
        {
            DisplayName = "/assets/hamburger/ic_menu_notification.png";
            DisplayItemName = "Notifications";
            
            NotificationCenterView = ncViewModel;
            this.MixpanelService = mixpanelService;
            this.SentryService = sentryService;

            // Only the language part of the setting is passed on; for example, "en-US" becomes
            // "en", and a setting without a hyphen is passed whole.
            ncViewModel.Locale = Properties.Settings.Default.AppLanguage.Split('-').FirstOrDefault();
        }

        #endregion Properties



        #region Methods

        public DummyViewModel NotificationCenterView
        {
            get { return _NotificationCenterView; }
            set
            {
                _NotificationCenterView = value;
                NotifyOfPropertyChange(() => NotificationCenterView);
            }
        }

        #endregion Methods

        protected override void OnActivate()
        {
            base.OnActivate();
            try
            {
                // This catch does not see exceptions thrown inside the background task of the
                // second call, because that call only starts the task.
                this.SendMixpanelEvent(); 
                this.SendViewNotificationMixpanelEvent();
            }
            catch (Exception ex)
            {
                this.SentryService.LoggingException(ex);
            }
        }

        public IMixpanelService MixpanelService { get; }
        public ISentryService SentryService { get; }

        /// <summary>
        /// Returns the wrapped view model itself, which implements INotificationUIHandler.
        /// </summary>
        public INotificationUIHandler NotificationUIHandler
        {
            get
            {
                return NotificationCenterView;
            }
        }

        private void SendMixpanelEvent()
        {
            var mixpanelProperties = new MixpanelProperties().MixPanelPropertiesDictionary;
            mixpanelProperties.Add("pending_notifications", this.UnreadNotificationCount);
            this.MixpanelService.FireEvent(MixpanelEvents.app_view_notification_center, AtomModel.HostingID, mixpanelProperties);
        }

        private void SendViewNotificationMixpanelEvent() 
        {
            // Runs off the UI thread, so sending one event per notification does not hold up
            // activation.
            Task.Run(()=>
            {
                if(this.NotificationCenterView.Notifications != null)
                {
                    foreach (var nc in this.NotificationCenterView.Notifications)
                    {
                        // Entries that are null, or that carry no notification, are skipped.
                        if (nc?.Notification != null)
                        {
                            var mixpanelProperties = nc.Notification.GetMixpanelPropertiesForNotification();
                            this.MixpanelService.FireEvent(MixpanelEvents.app_view_notification, AtomModel.HostingID, mixpanelProperties);
                        }
                    }
                }
            });            
        }
    }
}
