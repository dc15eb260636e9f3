/*
 * Same signature as IAtomService's Action<StatusModel> events, but as a named delegate type.
 */
using PelvaTec.Entity.Models;

namespace PelvaTec.Service.Helper.EventHandlers
{
    public delegate void CustomStatusEvent(StatusModel status);
}
