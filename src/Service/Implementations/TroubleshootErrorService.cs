using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// The texts and actions the back end gives for the VPN's error codes.
    /// </summary>
    public class TroubleshootErrorService : ITroubleshootErrorService
    {
        private readonly BackendClient client;
        private List<GeneralError> errors = new List<GeneralError>();

        public TroubleshootErrorService(IEventAggregator events)
        {
            this.client = new BackendClient(events);
        }

        /// <summary>
        /// Fetches the current list from the back end. Runs on a worker thread; failures go to
        /// the caller and the previous list stays.
        /// </summary>
        public void GetRealtimeChanges()
        {
            errors = Task.Run(Fetch).GetAwaiter().GetResult();
        }

        private async Task<List<GeneralError>> Fetch()
        {
            var reply = await client.Get<ErrorsReply>("api/troubleshoot-errors").ConfigureAwait(false);
            return reply?.body?.errors ?? new List<GeneralError>();
        }

        private class ErrorsReply
        {
            public ErrorsBody body { get; set; }
        }

        private class ErrorsBody
        {
            public List<GeneralError> errors { get; set; }
        }
    }
}
