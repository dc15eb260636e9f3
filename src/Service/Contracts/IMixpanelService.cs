/*
 * Fires a Mixpanel event; the properties dictionary may be left out.
 */
using System.Collections.Generic;

namespace PelvaTec.Service.Contracts
{
    public interface IMixpanelService
    {
        void FireEvent(string eventName, object hostingId, Dictionary<string, object> properties = null);
    }
}
