using System.Threading.Tasks;
using Caliburn.Micro;
using PelvaTec.Core.PelvaTec.Core.Exceptions;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// The signed-in account's port-forwarding add-on and its ports, as the back end gives them;
    /// the connection details show them.
    /// </summary>
    public class PortForwardingDetailsService : IPortForwardingDetailsService
    {
        private readonly BackendClient client;

        public PortForwardingDetailsService(IEventAggregator events)
        {
            this.client = new BackendClient(events);
        }

        /// <summary>
        /// A reply without the details (a refusal) throws.
        /// </summary>
        public async Task<PortForwardingDetails> GetPortForwardingDetails()
        {
            var reply = await client.Get<PortForwardingReply>("api/port-forwarding").ConfigureAwait(false);
            return reply?.body ?? throw new PelvaTecCoreException(reply?.header?.message ?? "No port-forwarding details", reply?.header?.response_code ?? 0);
        }

        private class PortForwardingReply
        {
            public PortForwardingDetails body { get; set; }

            public ReplyHeader header { get; set; }
        }
    }
}
