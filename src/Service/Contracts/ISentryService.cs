/*
 * The reporter Sentry.LoggingException prefers to calling the Sentry SDK directly.
 */
using System;

namespace PelvaTec.Service.Contracts
{
    public interface ISentryService
    {
        void LoggingException(Exception exception);
    }
}
