using PelvaTec.Entity.Models;

namespace PelvaTec.Service.Contracts
{
    public interface ITroubleshootErrorService
    {
        void GetRealtimeChanges();

        /// <summary>
        /// The error text and action fetched for a VPN error code; null when there is none.
        /// </summary>
        GeneralError GetError(int code);
    }
}
