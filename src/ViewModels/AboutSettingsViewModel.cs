/*
 * Configures a SettingsViewModel for the About menu entry: the constructor hands every dependency
 * straight to the base, then sets only the entry's icon, label and automation id.
 */
using Caliburn.Micro;
using PelvaTec.App.Interface;
using PelvaTec.Service.Contracts;

namespace PelvaTec.App.ViewModels
{
    /// <summary>
    /// The About menu screen: the settings screen's version and update section under its own
    /// menu item.
    /// </summary>
    public class AboutSettingsViewModel : SettingsViewModel
    {
        #region Constructor

        public AboutSettingsViewModel(IEventAggregator events,
            IAtomService atomService,
            IMixpanelService mixpanelService, UpdateViewModel updateViewModel,
            ICommonProperties commonProperties, CountriesConnectViewModel countriesConnectViewModel, QuickConnectViewModel QuickConnectViewModel) : base(QuickConnectViewModel, countriesConnectViewModel, events, atomService, mixpanelService, updateViewModel, commonProperties)
        {
            // DisplayName carries the menu icon's image path rather than a title.
            DisplayName = "/assets/hamburger/ic_menu_about.png";
            DisplayItemName = "ABOUT";
            // Identifier that UI automation uses to find this menu item.
            AutomationId = "ic_about_menu";
        }

        #endregion Constructor
    }
}
