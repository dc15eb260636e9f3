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

        public static bool InDesignMode => false;

        public static void OnUIThread(this System.Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke((Delegate)action);
        }

        public static void BeginOnUIThread(this System.Action action)
        {
            if (dispatcher == null)
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        public static Task OnUIThreadAsync(this System.Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return Task.FromResult(true);
            }
            return dispatcher.InvokeAsync(action).Task;
        }
    }
}
