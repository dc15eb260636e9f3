/*
 * Drives the notification centre and the analytics tracker against the stub back end, with the
 * test standing in for the dashboard. The first test runs the notifications service end to end. It
 * also forwards each mark-read and delete request the centre publishes to the dialer itself, then
 * checks both the back end's state and the tracked analytics events. The second test feeds lists
 * straight into a view model to check that repeats are not reported twice. The third test checks
 * which events reach the intake while the tracker is muted and unmuted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NotificationCenter.Controls.ViewModels;
using NotificationCenter.Infrastructure.Models;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    /// <summary>The notification centre and analytics.</summary>
    public class NotificationTests
    {
        /// <summary>
        /// Used to pass the centre's published requests on to the back end, the step the
        /// dashboard's handlers would take.
        /// </summary>
        private readonly IDialerToServerService dialer;

        public NotificationTests()
        {
            TestApp.Start();
            dialer = IoC.Get<IDialerToServerService>();
        }

        /// <summary>
        /// The notifications service fills the centre the dashboard hands it; a click opens the
        /// screen and a dismiss deletes, and the dashboard's handlers (mark read, delete) reach
        /// the back end.
        /// </summary>
        [Fact]
        public async Task CentreShowsTheBackEndsNotificationsAndActsOnThem()
        {
            // The new account starts with exactly one notification. The clear event at the end
            // shows that its primary button is titled "Connect now".
            var account = await TestApp.SignIn();
            // Kept for the analytics lookups after the centre is torn down, since those events are
            // filed under this username.
            var user = AtomModel.Username;
            var welcome = account.Notifications.Single();
            // Its title and primary button appear later in the click event, and its "open-screen"
            // action is what makes the click navigate.
            var protocols = TestApp.Backend.State.AddNotification(account, "New protocol", "Try it", "open-screen", "protocols", "Open");
            var screen = IoC.Get<NotificationsViewModel>();
            // Points the shared handler at this screen, so that what the service loads shows up in
            // this screen's centre.
            Common.NotificationUIHandler = screen.NotificationUIHandler;
            var centre = screen.NotificationCenterView;
            var service = IoC.Get<INotificationsService>();
            using (var published = new Published())
            {
                // Deinitialize sits in the finally block so the service stops even when an
                // assertion fails; the check after it relies on stopping having emptied the list.
                service.Initialize();
                try
                {
                    // The service fills the list and then counts, on its own thread.
                    Assert.True(await TestApp.Eventually(() => centre.Notifications.Count == 2 && centre.NotificationCenter.UnreadCount == 2));

                    // The "open-screen" action with "protocols" turns into one navigation request
                    // rather than a back-end call.
                    centre.Notifications.Single(x => x.Notification.Id == protocols.Id).PrimaryAction();
                    var navigate = Assert.Single(published.Of<NavigateToRequest>());
                    Assert.Equal(typeof(SettingsViewModel), navigate.ViewModelType);
                    // The settings screen casts the tab to its tab index; the protocol tab is 1.
                    Assert.Equal(1, (int)navigate.SelectedSettingsTab);
                    // The mark-read request arrives later than the click, so it is awaited and
                    // then sent by hand.
                    Assert.True(await TestApp.Eventually(() => published.Of<NotificationMarkReadRequest>().Any()));
                    await dialer.MarkNotificationAsRead(published.Of<NotificationMarkReadRequest>().Single().NotificationId);
                    Assert.True(protocols.IsRead);

                    // Dismiss publishes a delete instead of removing the notification locally;
                    // only after the dialer call does the account hold just the protocols one.
                    centre.Notifications.Single(x => x.Notification.Id == welcome.Id).Dismiss();
                    Assert.True(await TestApp.Eventually(() => published.Of<NotificationDeleteRequest>().Any()));
                    await dialer.DeleteNotification(published.Of<NotificationDeleteRequest>().Single().NotificationId);
                    Assert.Equal(new[] { protocols.Id }, account.Notifications.Select(x => x.Id));
                    // Zero, because the only remaining notification was marked read above.
                    Assert.Equal(0, centre.NotificationCenter.UnreadCount);
                }
                finally
                {
                    service.Deinitialize();
                }
                // Runs after Deinitialize: stopping the service clears the centre's list.
                Assert.Empty(centre.Notifications);
            }

            // Two receive events, one for each notification the service listed.
            Assert.Equal(2, (await TestApp.Tracked(MixpanelEvents.app_receive_notification, user, 2)).Count);
            var click = Assert.Single(await TestApp.Tracked(MixpanelEvents.app_click_notification, user));
            Assert.Equal("New protocol", click.Property("title"));
            Assert.Equal("primary", click.Property("cta_clicked"));
            Assert.Equal("Connect now", Assert.Single(await TestApp.Tracked(MixpanelEvents.app_clear_notification, user)).Property("cta_primary_title"));
        }

        /// <summary>
        /// The list is refreshed every minute: a notification already listed is not reported
        /// again, and its "dismiss" button takes it off the list and deletes it.
        /// </summary>
        [Fact]
        public async Task RefreshReportsOnlyNewNotificationsAndDismissButtonDeletes()
        {
            // A fresh username keeps this test's analytics events apart from those of other tests.
            AtomModel.Username = "centre-" + Guid.NewGuid().ToString("N");
            // The view model is fed directly, without the notifications service.
            var centre = IoC.Get<DummyViewModel>();
            using (var published = new Published())
            {
                centre.SetNotifications(new[] { Notification("a", "dismiss") });
                // The second refresh repeats "a" and adds "b". Only "b" is new, so two receive
                // events in total are expected (a once, b once).
                centre.SetNotifications(new[] { Notification("a", "dismiss"), Notification("b", "quick-connect") });

                // The primary action of "a" is "dismiss". Clicking it removes "a" from the list at
                // once and publishes a delete for "a".
                centre.Notifications.Single(x => x.Notification.Id == "a").PrimaryAction();
                Assert.Equal(new[] { "b" }, centre.Notifications.Select(x => x.Notification.Id));
                Assert.True(await TestApp.Eventually(() => published.Of<NotificationDeleteRequest>().Any(x => x.NotificationId == "a")));
            }
            // First waits until the two expected receive events are there. Then it pauses and
            // counts again, so a late duplicate for "a" would make the count three.
            await TestApp.Tracked(MixpanelEvents.app_receive_notification, AtomModel.Username, 2);
            await Task.Delay(300);
            Assert.Equal(2, (await TestApp.Tracked(MixpanelEvents.app_receive_notification, AtomModel.Username)).Count);
        }

        /// <summary>
        /// Builds a notification with only an English title and a primary button whose action is
        /// the given one.
        /// </summary>
        private static NotificationDTO Notification(string id, string action) => new NotificationDTO
        {
            Id = id,
            Title = new LocalizedText { En = "Title " + id },
            CtaPrimary = new ClickToActionDTO { Action = action, Title = new LocalizedText { En = "Go" } },
            CreatedAt = DateTime.UtcNow
        };

        /// <summary>
        /// An analytics event reaches the intake with the properties every event carries;
        /// nothing is sent while the tracker is muted.
        /// </summary>
        [Fact]
        public async Task AnalyticsEventsReachTheIntakeUnlessMuted()
        {
            // A fresh username so that Single below sees only this test's events.
            var user = AtomModel.Username = "analytics-" + Guid.NewGuid().ToString("N");
            var analytics = IoC.Get<IMixpanelService>();
            // Unmuting is in the finally block so a throw here cannot leave later tests muted.
            Common.MuteTracker = true;
            try
            {
                analytics.SendAppClickSetupDevices("Mac");
            }
            finally
            {
                Common.MuteTracker = false;
            }
            analytics.SendAppClickSetupDevices("iOS");

            // Single proves the "Mac" click made while muted was never sent.
            var sent = Assert.Single(await TestApp.Tracked(MixpanelEvents.app_click_setupdevice, user));
            Assert.Equal("iOS", sent.Property("setup_devicetype"));
            Assert.Equal(Common.ProductVersion, sent.Property("app_version"));
            Assert.Equal("en", sent.Property("language"));
            // False because this test makes no VPN connection.
            Assert.Equal(false, sent.Property("is_connected"));
        }
    }
}
