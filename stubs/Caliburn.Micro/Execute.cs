// Stand-in for Caliburn.Micro 3.x: runs work on the UI dispatcher once the bootstrapper has
// captured one, and inline where there is none (tests, background services).
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static Dispatcher dispatcher;

        public static void InitializeWithDispatcher() => dispatcher = Dispatcher.CurrentDispatcher;

        public static void OnUIThread(this System.Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, action);
            }
        }

        public static void BeginOnUIThread(this System.Action action)
        {
            if (dispatcher == null)
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }

        public static Task OnUIThreadAsync(this System.Action action)
        {
            var completion = new TaskCompletionSource<bool>();
            System.Action run = () =>
            {
                try
                {
                    action();
                    completion.SetResult(true);
                }
                catch (Exception exception)
                {
                    completion.SetException(exception);
                }
            };
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                run();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, run);
            }
            return completion.Task;
        }
    }
}
