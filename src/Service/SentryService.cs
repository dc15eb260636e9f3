using System;
using PelvaTec.Service.Contracts;
using Sentry;

namespace PelvaTec.Service
{
    /// <summary>
    /// Reports handled exceptions to Sentry when a DSN is set; with none it reports nothing.
    /// </summary>
    public class SentryService : ISentryService
    {
        private readonly object sync = new object();
        private readonly string dsn;
        private IDisposable sdk;

        public SentryService(string dsn)
        {
            this.dsn = dsn;
        }

        public void LoggingException(Exception exception)
        {
            if (string.IsNullOrWhiteSpace(dsn) || exception == null)
            {
                return;
            }
            lock (sync)
            {
                // The crash handler's own Init and Dispose leave the SDK shut down: set it up again.
                if (sdk == null || !SentrySdk.IsEnabled)
                {
                    sdk = SentrySdk.Init(options =>
                    {
                        options.Dsn = dsn;
                        options.Environment = App.Common.Environment;
                        options.Release = App.Common.ProductVersion;
                    });
                }
            }
            SentrySdk.CaptureException(exception);
        }
    }
}
