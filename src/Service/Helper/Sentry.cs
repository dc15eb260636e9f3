using System;
using Caliburn.Micro;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Helper
{
    public static class Sentry
    {
        /// <summary>
        /// Reports an exception through the program's ISentryService when the container has one,
        /// otherwise straight to the Sentry SDK (which drops it when Sentry is not initialized).
        /// </summary>
        public static void LoggingException(System.Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            ISentryService sentryService = null;
            try
            {
                sentryService = IoC.Get<ISentryService>();
            }
            catch (Exception)
            {
                // No container yet, or no ISentryService registered.
            }
            if (sentryService != null)
            {
                sentryService.LoggingException(exception);
            }
            else
            {
                global::Sentry.SentrySdk.CaptureException(exception);
            }
        }
    }
}
