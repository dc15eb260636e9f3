/*
 * Fetches the port forwarding details asynchronously as a PortForwardingDetails DTO.
 */
using System.Threading.Tasks;
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.Service.Contracts
{
    public interface IPortForwardingDetailsService
    {
        Task<PortForwardingDetails> GetPortForwardingDetails();
    }
}
