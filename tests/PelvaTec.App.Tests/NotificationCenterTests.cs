using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NotificationCenter.Controls.ViewModels;
using NotificationCenter.Infrastructure.Models;
using PelvaTec.App.Handlers;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Service.Contracts;
using Xunit;

namespace PelvaTec.App.Tests
{
    public class NotificationCenterTests
    {
        /// <summary>Records what the notification centre publishes.</summary>
        private class Published : IHandle<NavigateToRequest>, IHandle<NotificationMarkReadRequest>, IHandle<NotificationDeleteRequest>
        {
            public BlockingCollection<object> Messages { get; } = new BlockingCollection<object>();
            public void Handle(NavigateToRequest message) => Messages.Add(message);
            public void Handle(NotificationMarkReadRequest message) => Messages.Add(message);
            public void Handle(NotificationDeleteRequest message) => Messages.Add(message);

            public List<object> Take(int count)
            {
                var taken = new List<object>();
                for (int i = 0; i < count; i++)
                {
                    Assert.True(Messages.TryTake(out var message, TimeSpan.FromSeconds(5)));
                    taken.Add(message);
                }
                return taken;
            }
        }

        private class Analytics : IMixpanelService
        {
            public ConcurrentQueue<string> Events { get; } = new ConcurrentQueue<string>();
            public void FireEvent(string eventName, object hostingId, Dictionary<string, object> properties = null) => Events.Enqueue(eventName);
        }

        private static NotificationDTO Notification(string id, string action, string destination) => new NotificationDTO
        {
            Id = id,
            Title = new LocalizedText { En = "Title " + id },
            Description = new LocalizedText { En = "Body " + id },
            CtaPrimary = new ClickToActionDTO { Action = action, Destination = destination, Title = new LocalizedText { En = "Go" } },
            CreatedAt = DateTime.UtcNow
        };

        /// <summary>Built the way DashboardViewModel and the container build them.</summary>
        private static DummyViewModel CreateCentre(IEventAggregator events, Analytics analytics)
        {
            var lifecycle = new NotificationLifecycleHandler(events, analytics, new NotificationDelegates(events));
            return new DummyViewModel(new NotificationViewModel(lifecycle));
        }

        [Fact]
        public void ClickOpensScreenAndMarksReadDismissDeletes()
        {
            var events = new EventAggregator();
            var published = new Published();
            events.Subscribe(published);
            var analytics = new Analytics();
            var centre = CreateCentre(events, analytics);

            centre.SetNotifications(new[] { Notification("n1", "open-screen", "protocols"), Notification("n2", "open-url", "https://example.org/") });
            Assert.Equal(2, centre.NotificationCenter.UnreadCount);

            var first = centre.Notifications.Single(x => x.Notification.Id == "n1");
            first.PrimaryAction();
            var afterClick = published.Take(2);
            var navigate = afterClick.OfType<NavigateToRequest>().Single();
            Assert.Equal(typeof(SettingsViewModel), navigate.ViewModelType);
            Assert.Equal("n1", afterClick.OfType<NotificationMarkReadRequest>().Single().NotificationId);
            Assert.Equal(1, centre.NotificationCenter.UnreadCount);

            var second = centre.Notifications.Single(x => x.Notification.Id == "n2");
            second.Dismiss();
            var afterDismiss = published.Take(2);
            Assert.Equal("n2", afterDismiss.OfType<NotificationMarkReadRequest>().Single().NotificationId);
            Assert.Equal("n2", afterDismiss.OfType<NotificationDeleteRequest>().Single().NotificationId);
            Assert.Single(centre.Notifications);
            Assert.Equal(0, centre.NotificationCenter.UnreadCount);

            Assert.Equal(new[] { "app_receive_notification", "app_receive_notification", "app_click_notification", "app_clear_notification" }, analytics.Events.ToArray());
        }

        [Fact]
        public void RefreshReportsOnlyNewNotificationsAndDismissButtonDeletes()
        {
            var events = new EventAggregator();
            var published = new Published();
            events.Subscribe(published);
            var analytics = new Analytics();
            var centre = CreateCentre(events, analytics);

            centre.SetNotifications(new[] { Notification("a", "dismiss", null) });
            centre.SetNotifications(new[] { Notification("a", "dismiss", null), Notification("b", "quick-connect", null) });
            Assert.Equal(2, analytics.Events.Count(x => x == "app_receive_notification"));

            centre.Notifications.Single(x => x.Notification.Id == "a").PrimaryAction();
            var messages = published.Take(2);
            Assert.Equal("a", messages.OfType<NotificationDeleteRequest>().Single().NotificationId);
            Assert.Equal(new[] { "b" }, centre.Notifications.Select(x => x.Notification.Id));
        }
    }
}
