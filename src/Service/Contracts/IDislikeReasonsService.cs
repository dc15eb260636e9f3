/*
 * Declares a synchronous list of dislike reasons and a void GetRealtimeChanges call.
 */
using System.Collections.Generic;
using PelvaTec.Entity.Models;

namespace PelvaTec.Service.Contracts
{
    public interface IDislikeReasonsService
    {
        IEnumerable<DislikeReasonModel> GetDislikeReasons();
        void GetRealtimeChanges();
    }
}
