/*
 * Adds language selection and an external "read more" link to the inherited settings screen. The
 * constructor reorders its arguments to match SettingsViewModel's parameter order.
 */
using Caliburn.Micro;
using PelvaTec.Entity.Models;
using PelvaTec.App.Interface;
using PelvaTec.Service.Contracts;
using System.Diagnostics;

namespace PelvaTec.App.ViewModels
{
    public class FenlatecSettingsViewModel : SettingsViewModel
    {
       
        #region Constructor


        public FenlatecSettingsViewModel(IEventAggregator events,
            IAtomService atomService,
            IMixpanelService mixpanelService, UpdateViewModel updateViewModel,
            ICommonProperties commonProperties,CountriesConnectViewModel countriesConnectViewModel, QuickConnectViewModel QuickConnectViewModel) : base(QuickConnectViewModel, countriesConnectViewModel,events, atomService, mixpanelService, updateViewModel, commonProperties)
        {
           
        }


        #endregion Constructor

        #region Methods

        public void LanguageItemClicked(LanguageModel language)
        {

            // Sets IsSelected on each entry by comparing it to the argument with ==. A null or
            // unknown language leaves every entry unselected.
            Languages.ForEach(x => x.IsSelected = (language == x));
        }
        public void GotoReadMore()
        {
            // Passes a fixed web address to Process.Start and keeps no handle to the started
            // process.
            Process.Start("https://www.vendorvpn.example/");
        }

        #endregion Methods

    }
}
