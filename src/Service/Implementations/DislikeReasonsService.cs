using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// The reasons a user can give for rating a session down, as the back end lists them.
    /// </summary>
    public class DislikeReasonsService : IDislikeReasonsService
    {
        private readonly BackendClient client;
        private List<DislikeReasonModel> reasons;

        public DislikeReasonsService(IEventAggregator events)
        {
            this.client = new BackendClient(events);
        }

        /// <summary>
        /// The last list fetched. When none has been fetched yet it is fetched now; if that
        /// fails the list is empty.
        /// </summary>
        public IEnumerable<DislikeReasonModel> GetDislikeReasons()
        {
            var current = reasons;
            if (current == null)
            {
                try
                {
                    current = reasons = Task.Run(Fetch).GetAwaiter().GetResult();
                }
                catch (System.Exception)
                {
                    return Enumerable.Empty<DislikeReasonModel>();
                }
            }
            return current.ToList();
        }

        /// <summary>
        /// Fetches the current list from the back end. Runs on a worker thread; failures go to
        /// the caller.
        /// </summary>
        public void GetRealtimeChanges()
        {
            reasons = Task.Run(Fetch).GetAwaiter().GetResult();
        }

        private async Task<List<DislikeReasonModel>> Fetch()
        {
            var reply = await client.Get<ReasonsReply>("api/dislike-reasons").ConfigureAwait(false);
            return reply?.body?.reasons ?? new List<DislikeReasonModel>();
        }

        private class ReasonsReply
        {
            public ReasonsBody body { get; set; }
        }

        private class ReasonsBody
        {
            public List<DislikeReasonModel> reasons { get; set; }
        }
    }
}
