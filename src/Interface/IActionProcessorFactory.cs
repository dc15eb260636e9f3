/*
 * Maps a PureLinksActions value to the IActionHandler returned for it.
 */
using PelvaTec.App.Handlers;
using PelvaTec.Entity.Enums;

namespace PelvaTec.App.Interface
{
    public interface IActionProcessorFactory
    {
        IActionHandler GetActionProcessor(PureLinksActions Action);
    }
}
