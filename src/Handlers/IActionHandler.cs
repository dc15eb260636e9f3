/*
 * Contract for handling a PureAction's parameters together with a URL.
 */
using PelvaTec.Entity.Models.DTO;

namespace PelvaTec.App.Handlers
{
    public interface IActionHandler
    {
        void Process(PureAction pureAction, string url);
    }
}
