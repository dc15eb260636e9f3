using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.App.Models;
using PelvaTec.App.ViewModels;
using PelvaTec.Entity.Models.DTO;
using Store;

namespace PelvaTec.App.Engine
{
    /// <summary>
    /// Buys an add-on through the store. A paid purchase refreshes the add-on's details; an
    /// unpaid one shows the add-on popup, which can only be closed.
    /// </summary>
    public class AddonPurchaseEngine : IAddonPurchaseEngine
    {
        private readonly IEventAggregator events;
        private readonly IWindowManager windowManager;

        public AddonPurchaseEngine(IEventAggregator events, IWindowManager windowManager)
        {
            this.events = events;
            this.windowManager = windowManager;
        }

        public void Purchase(AddonType addonType)
        {
            var result = AddonStore.RequestPurchase(addonType.ToString());
            if (result.IsPaid)
            {
                events.PublishOnUIThread(new RefreshAddonDetails { AddonType = addonType });
                return;
            }
            var popup = IoC.Get<GetAddonViewModel>();
            popup.EnableCloseButton = true;
            windowManager.ShowDialog(popup);
        }
    }
}
