/*
 * Handles notification-center lifecycle callbacks: actions on a notification, arrival of a
 * notification and changes in the unread count. Actions become mark-read and delete requests
 * published on a background thread through IEventAggregator. Clicks on a call to action are
 * dispatched to INotificationDelegates by their action string. Each received, clicked or dismissed
 * notification is also reported to Mixpanel, using the properties from
 * GetMixpanelPropertiesForNotification plus keys for that event.
 */
using Caliburn.Micro;
using NotificationCenter.Infrastructure.Handlers;
using NotificationCenter.Infrastructure.Models;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using System;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.Handlers
{
    public class NotificationLifecycleHandler : INotificationLifecycleHandler
    {
        public INotificationDelegates NotificationDelegates { get; }
        public IEventAggregator Events { get; }
        public IMixpanelService MixpanelService { get; }
        public NotificationLifecycleHandler(IEventAggregator eventAggregator, IMixpanelService mixpanelService, INotificationDelegates notificationDelegates)
        {
            Events = eventAggregator;
            MixpanelService = mixpanelService;
            NotificationDelegates = notificationDelegates;
        }
        public void OnActionPerformed(NotificationActionType type, NotificationDTO notification, ClickToActionDTO cta)
        {
            // Every action type first publishes a mark-read request for the notification,
            // including types not handled below.
            MarkRead(notification.Id);
            switch (type)
            {
                case NotificationActionType.Click:
                    {
                        /// Execute Action
                        ExecuteNotificationAction(cta, notification);
                        break;
                    }
                case NotificationActionType.Dismiss:
                    {
                        Delete(notification);
                        break;
                    }
            }
        }

        public void OnNotificationReceived(NotificationDTO notification)
        {
            SendReceivedNotificationToMixpanel(notification);
        }

        public void OnReadCountChanged(int numberOfUnreadNotifications)
        {
        }
        private void MarkRead(string notificationId)
        {
            /// Raise Mark Notification Request
            Events.PublishOnBackgroundThread(new NotificationMarkReadRequest()
            {
                NotificationId = notificationId
            });
        }
        private void Delete(NotificationDTO notification)
        {
            // The dismiss analytics event fires before the delete request is published. Both a
            // Dismiss action and a call to action whose action is dismiss arrive here.
            SendDismissNotificationToMixpanel(notification);
            /// Raise Delete Notification Request
            Events.PublishOnBackgroundThread(new NotificationDeleteRequest()
            {
                NotificationId = notification.Id
            });
        }
        private void ExecuteNotificationAction(ClickToActionDTO action, NotificationDTO notification)
        {
            // The click is reported before dispatch, so action strings not matched below are still
            // tracked but cause nothing else.
            SendClickNotificationToMixpanel(notification, action);
            switch (action.Action)
            {
                case "open-url":
                    NotificationDelegates.OpenUrl(action?.Destination);
                    break;
                case "open-screen":
                    NotificationDelegates.OpenScreen(action?.Destination);
                    break;
                case "open-member-area":
                    NotificationDelegates.OpenMembersArea(action?.Destination);
                    break;
                case "quick-connect":
                    // quick-connect ignores Destination and connects with all default arguments.
                    NotificationDelegates.Connect();
                    break;
                case "dismiss":
                    // A dismiss call to action deletes the notification after OnActionPerformed
                    // has already marked it read.
                    Delete(notification);
                    break;
            }
        }
        private void SendClickNotificationToMixpanel(NotificationDTO? notification, ClickToActionDTO action)
        {
            if (notification != null)
            {
                var dict = notification.GetMixpanelPropertiesForNotification();
                dict.Add("action", action.Action);
                dict.Add("destination", action.Destination);
                // cta_clicked compares action strings only. If both calls to action use open-url,
                // a click on either is reported as primary.
                dict.Add("cta_clicked", action.Action == notification.CtaPrimary?.Action ? "primary" : "secondary");
                MixpanelService.FireEvent(MixpanelEvents.app_click_notification, AtomModel.HostingID, dict);
            }
        }

        private void SendDismissNotificationToMixpanel(NotificationDTO? notification)
        {
            if (notification != null)
            {
                var dict = notification.GetMixpanelPropertiesForNotification();
                // Clearing a notification sends only the shared notification properties, and
                // nothing is sent for a null notification.
                MixpanelService.FireEvent(MixpanelEvents.app_clear_notification, AtomModel.HostingID, dict);
            }
        }

        private void SendReceivedNotificationToMixpanel(NotificationDTO? notification)
        {
            if (notification != null)
            {
                var dict = notification.GetMixpanelPropertiesForNotification();
                MixpanelService.FireEvent(MixpanelEvents.app_receive_notification, AtomModel.HostingID, dict);
            }
        }
    }
}
