using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using Store;

namespace PelvaTec.App.Engine
{
    /// <summary>
    /// Buys an add-on through the store. A paid purchase refreshes the add-on's details; an
    /// unpaid one changes nothing.
    /// </summary>
    public class AddonPurchaseEngine : IAddonPurchaseEngine
    {
        private readonly IEventAggregator events;

        public AddonPurchaseEngine(IEventAggregator events)
        {
            this.events = events;
        }

        public void Purchase(AddonType addonType)
        {
            var result = AddonStore.RequestPurchase(addonType.ToString(), AtomModel.Username);
            if (result.IsPaid)
                events.PublishOnUIThread(new RefreshAddonDetails { AddonType = addonType });
        }
    }
}
