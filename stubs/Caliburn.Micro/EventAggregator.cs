// Stand-in for Caliburn.Micro 3.x: the event aggregator with the 3.x handler shape
// (void Handle(T)), written from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public interface IHandle { }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        bool HandlerExistsFor(Type messageType);
        void Publish(object message, Action<System.Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> handlers = new List<WeakReference>();

        /// <summary>
        /// A null subscriber is not rejected here, while Caliburn throws ArgumentNullException.
        /// </summary>
        public void Subscribe(object subscriber)
        {
            lock (handlers)
            {
                if (handlers.Any(h => ReferenceEquals(h.Target, subscriber)))
                {
                    return;
                }
                handlers.Add(new WeakReference(subscriber));
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (handlers)
            {
                handlers.RemoveAll(h => ReferenceEquals(h.Target, subscriber));
            }
        }

        public bool HandlerExistsFor(Type messageType)
        {
            lock (handlers)
            {
                return handlers.Select(h => h.Target).Any(t => t != null && HandleMethods(t, messageType).Any());
            }
        }

        /// <summary>
        /// Neither argument is checked up front as in Caliburn, which throws ArgumentNullException;
        /// here a null marshal fails when called, and a null message fails only once a live
        /// subscriber is reached.
        /// </summary>
        public void Publish(object message, Action<System.Action> marshal)
        {
            object[] targets;
            lock (handlers)
            {
                handlers.RemoveAll(h => !h.IsAlive);
                targets = handlers.Select(h => h.Target).Where(t => t != null).ToArray();
            }
            marshal(() =>
            {
                foreach (var target in targets)
                {
                    foreach (var method in HandleMethods(target, message.GetType()))
                    {
                        method.Invoke(target, new[] { message });
                    }
                }
            });
        }

        private static IEnumerable<MethodInfo> HandleMethods(object target, Type messageType)
        {
            return target.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                            && i.GetGenericArguments()[0].IsAssignableFrom(messageType))
                .Select(i => i.GetMethod("Handle"));
        }
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
            => eventAggregator.Publish(message, action => action());

        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
            => eventAggregator.Publish(message, action => Execute.OnUIThread(action));

        public static Task PublishOnUIThreadAsync(this IEventAggregator eventAggregator, object message)
        {
            Task task = null;
            eventAggregator.Publish(message, action => task = Execute.OnUIThreadAsync(action));
            return task;
        }

        public static void PublishOnBackgroundThread(this IEventAggregator eventAggregator, object message)
            => eventAggregator.Publish(message, action => Task.Run(action));
    }
}
