/*
 * Declares a single void GetRealtimeChanges call, as IDislikeReasonsService also does.
 */
namespace PelvaTec.Service.Contracts
{
    public interface ITroubleshootErrorService
    {
        void GetRealtimeChanges();
    }
}
