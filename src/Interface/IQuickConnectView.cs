/*
 * Marker interface with no members; implementing it adds no obligations.
 */
namespace PelvaTec.App.Interface
{
    public interface IQuickConnectView
    {

    }
}
