/*
 * Maps a PureLinksActions value to its handler: Connect resolves a ConnectActionHandler from the
 * Caliburn.Micro IoC container, and every other action gets null, so callers must check the
 * result.
 */
using System;
using PelvaTec.App.Handlers;
using PelvaTec.App.Interface;
using Caliburn.Micro;
using PelvaTec.Entity.Enums;

namespace PelvaTec.App.Factory
{
    public class ActionProcessorFactory : IActionProcessorFactory
    {
        IActionHandler _actionHandler;
        public ActionProcessorFactory(IActionHandler actionHandler)
        {
            _actionHandler = actionHandler;
        }
        public IActionHandler GetActionProcessor(PureLinksActions Action)
        {
            if (Action == PureLinksActions.Connect)
            {
                return IoC.Get<ConnectActionHandler>();
            }
            return null;
        }


    }
}
