namespace PelvaTec.Service.Contracts
{
    public interface IPortForwardingDetailsService
    {

    }
}
