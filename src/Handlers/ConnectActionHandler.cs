/*
 * Turns a parsed connect action into a call to INotificationDelegates.Connect, always flagged as a
 * deep link.
 */
using PelvaTec.Entity.Models.DTO;
using System;
using System.Linq;

namespace PelvaTec.App.Handlers
{
    public class ConnectActionHandler : IActionHandler
    {
        public INotificationDelegates _notificationDelegates { get; }
        public ConnectActionHandler(INotificationDelegates notificationDelegates)
        {
            this._notificationDelegates = notificationDelegates;
        }
        public void Process(PureAction pureAction, string url)
        {
            // Parameters map as first = country, second = protocol when there are at least two,
            // and last == "1" = intrusive. So ["us","tcp","1"] gives us, tcp, true, and ["us"]
            // gives us, null, false.
            _notificationDelegates.Connect(pureAction.parameters?.FirstOrDefault(),
                                    pureAction.parameters?.Count() > 1 ? pureAction.parameters?.ElementAt(1) : null,
                                    url, true, pureAction.parameters?.LastOrDefault()?.Equals("1") == true);
        }
    }
}
