using PelvaTec.Service.Contracts;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// Handed to the quick-connect screen; no screen calls a member of it yet (the connection
    /// details read their PortForwardingDetailsStatus from ConnectionStatus).
    /// </summary>
    public class PortForwardingDetailsService : IPortForwardingDetailsService
    {
    }
}
