using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using NotificationCenter.Infrastructure.Models;
using PelvaTec.Entity.Exceptions;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// Keeps the signed-in user's notifications from the back end: fetched when started and
    /// then every minute. New ones go to the notification lifecycle handler, the list goes to
    /// the notification centre, and a change of the unread count is announced.
    /// </summary>
    public class NotificationsService : INotificationsService
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(1);

        private readonly BackendClient client;
        private readonly object sync = new object();
        private Timer timer;
        private int generation;
        private int polling; // the generation whose fetch is under way, 0 for none
        private int? unreadCount;

        public NotificationsService(IEventAggregator events)
        {
            this.client = new BackendClient(events);
        }

        public event Action<int> NotificationsUnreadCountChanged;

        /// <summary>
        /// The notifications of the last fetch, newest first.
        /// </summary>
        private IReadOnlyList<NotificationDTO> Notifications { get; set; } = new List<NotificationDTO>();

        /// <summary>
        /// Starts fetching; a second call while running does nothing.
        /// </summary>
        public void Initialize()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    return;
                }
                var current = ++generation;
                timer = new Timer(_ => Poll(current), null, TimeSpan.Zero, PollInterval);
            }
        }

        /// <summary>
        /// Stops fetching and forgets the user's notifications; a known unread count drops to 0.
        /// </summary>
        public void Deinitialize()
        {
            bool hadUnread;
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
                generation++;
                hadUnread = unreadCount > 0;
                unreadCount = null;
                Notifications = new List<NotificationDTO>();
            }
            ShowInNotificationCentre(new List<NotificationDTO>());
            if (hadUnread)
            {
                NotificationsUnreadCountChanged?.Invoke(0);
            }
        }

        private async void Poll(int pollGeneration)
        {
            // A slow reply must not overlap the next tick of the same generation.
            if (Interlocked.Exchange(ref polling, pollGeneration) == pollGeneration)
            {
                return;
            }
            try
            {
                var reply = await client.Get<NotificationsReply>("api/notifications").ConfigureAwait(false);
                var list = reply?.body?.notifications ?? new List<NotificationDTO>();

                bool countChanged;
                int count;
                lock (sync)
                {
                    // Deinitialize (user switch, logout) ran while this fetch was under way.
                    if (pollGeneration != generation)
                    {
                        return;
                    }
                    count = list.Count(x => !x.IsRead);
                    countChanged = unreadCount != count;
                    unreadCount = count;
                    Notifications = list;
                }

                ShowInNotificationCentre(Notifications);
                if (countChanged)
                {
                    NotificationsUnreadCountChanged?.Invoke(count);
                }
            }
            catch (ForceLogoutException)
            {
                // The session is over and a logout is already requested.
                Deinitialize();
            }
            catch (Exception)
            {
                // The back end could not be reached; the next tick tries again.
            }
            finally
            {
                Interlocked.CompareExchange(ref polling, 0, pollGeneration);
            }
        }

        /// <summary>
        /// The notification centre lists them and reports the new ones to the lifecycle handler.
        /// </summary>
        private static void ShowInNotificationCentre(IEnumerable<NotificationDTO> notifications)
        {
            App.Common.NotificationUIHandler?.SetNotifications(notifications);
        }

        private class NotificationsReply
        {
            public NotificationsBody body { get; set; }
        }

        private class NotificationsBody
        {
            public List<NotificationDTO> notifications { get; set; }
        }
    }
}
