/*
 * Holds the bindable country, city, recent, favorite, dedicated-IP and fastest-server collections
 * and flags that the connect tab's location list binds to. Most state lives on the shared
 * AtomModel and Common.UserSettings: properties read from or write to it, then raise change
 * notifications for the Show/Hide properties derived from it. On each activation it re-reads
 * server-type and ping settings, rebuilds the lists from AtomModel in rank order, reapplies the
 * saved sort and resets the search text. On view load it awaits the same loading routine and
 * refreshes the dedicated-IP and fastest-server visibility. The constructor subscribes it to the
 * event aggregator for the three message types it implements IHandle for.
 */
using PelvaTec.App.Models;
using PelvaTec.App.Views;
using Caliburn.Micro;
using Newtonsoft.Json;
using PelvaTec.Core.Interfaces;
using PelvaTec.Core;
using PelvaTec.Descifrar;
using PelvaTec.Entity;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Service.Models;
using PelvaTec.ThirdPartyInstallerLauncher;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.ServiceProcess;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Timer = System.Threading.Timer;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus,
        IHandle<OnUpdateDedicatedIP>,
        IHandle<OnClearPreference>,
        IHandle<ShowP2PLocations>
        {
        #region private variablesConnect 
        /// <summary>
        /// Injected by the constructor; exceptions caught in OnActivate and OnViewLoaded go to
        /// _sentryService.
        /// </summary>
        IAtomService _atomService;
        ISentryService _sentryService;
        IEventAggregator _events;
        IMixpanelService _mixpanelService;
        private ILogger logger;
        private CountryModel _selectedCountry;
        /// <summary>
        /// The backing collections start empty. Until Countries gets items, the Hide properties
        /// read true and RebindLocation skips its rebuild.
        /// </summary>
        BindableCollection<CountryModel> _countries = new BindableCollection<CountryModel>();
        BindableCollection<CountryModel> _countriesRecent = new BindableCollection<CountryModel>();
        BindableCollection<CityModel> _citiesRecent = new BindableCollection<CityModel>();
        BindableCollection<LocationModel> _locationsRecent = new BindableCollection<LocationModel>();
        BindableCollection<CountryModel> _favoriteRecent = new BindableCollection<CountryModel>();
        BindableCollection<LocationModel> _favoritelocationRecent = new BindableCollection<LocationModel>();
        BindableCollection<CityModel> _cities = new BindableCollection<CityModel>();
        BindableCollection<DedicatedIPModel> _dedicatedmodel = new BindableCollection<DedicatedIPModel>();
        BindableCollection<CityModel> _fastestmodel = new BindableCollection<CityModel>();

        /// <summary>
        /// Starts empty rather than null because DockHeight reads Filter.Length directly. An empty
        /// filter gives DockHeight 435 and IsFilter false.
        /// </summary>
        private string filter = "";

        private bool _showDedicatedIP;
        private bool _isShowFilters;
        private bool _isSortOptionOpen;
        bool _showCountries = true;
        bool _showLoader;
        bool _isLocationSearchBarEnabled;
        bool _showCities;
        bool _showBackToCity;
        bool _showFavorites;
        bool _isShowPingValues;
        /// <summary>
        /// These server-type flags take the user settings at construction. OnActivate reassigns
        /// them through their properties on every activation, so later changes to the settings are
        /// picked up.
        /// </summary>
        bool _IsAllServers = Common.UserSettings.AllServers;
        string _favoritesCount = "0";
        bool _IsTorServers = Common.UserSettings.TorServer;
        bool _IsVirtualServers = Common.UserSettings.VirtualServer;
        bool _IsQuantumServers = Common.UserSettings.QRServer;
        bool _IsP2PServers = Common.UserSettings.P2PServer;
        bool _IsObfuscatedServers = Common.UserSettings.ObfuscatedServer;
        /// <summary>
        /// Replaced in the constructor with the last-ping prefix followed by the not-available
        /// text.
        /// </summary>
        string _lastPingTime = string.Empty;
        string _selectedSortingOption;
        #endregion

        #region public variables 
        /// <summary>
        /// Replacing the collection also refreshes HideDedicatedIP. Adding items to the existing
        /// collection does not raise that notification.
        /// </summary>
        public BindableCollection<DedicatedIPModel> DedicatedModel
        {
            get
            {
                return _dedicatedmodel;
            }
            set
            {
                _dedicatedmodel = value;
                NotifyOfPropertyChange(() => DedicatedModel);
                NotifyOfPropertyChange(() => HideDedicatedIP);
            }
        }

        /// <summary>
        /// Replacing it refreshes both visibility properties. HideFastestServer reads
        /// FastestModel.Count, while ShowFastestServer reads FastestLocation instead.
        /// </summary>
        public BindableCollection<CityModel> FastestModel
        {
            get
            {
                return _fastestmodel;
            }
            set
            {
                _fastestmodel = value;
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => HideFastestServer);
                NotifyOfPropertyChange(() => ShowFastestServer);
            }
        }
        public BindableCollection<CountryModel> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                NotifyOfPropertyChange(() => Countries);
            }
        }
        public BindableCollection<CityModel> Cities
        {
            get { return _cities; }
            set
            {
                _cities = value;
                NotifyOfPropertyChange(() => Cities);
            }
        }
        public BindableCollection<CountryModel> CountriesRecent
        {
            get
            {
                return _countriesRecent;
            }
            set
            {
                _countriesRecent = value;
                NotifyOfPropertyChange(() => CountriesRecent);
            }
        }
        public BindableCollection<LocationModel> LocationsRecent
        {
            get { return _locationsRecent; }
            set
            {
                _locationsRecent = value;
                NotifyOfPropertyChange(() => LocationsRecent);
                NotifyOfPropertyChange(() => HideLocationRecent);
            }
        }
        /// <summary>
        /// True for an empty recent list. It is re-read by bindings only when LocationsRecent is
        /// replaced through its setter.
        /// </summary>
        public bool HideLocationRecent
        {
            get { return LocationsRecent.Count == 0 ? true : false; }
        }
        public bool ShowDedicatedIP
        {
            // Derived on every read. It is true only when AtomModel holds a dedicated IP whose
            // body.dedicated_ip_detail.host is non-empty; a missing level anywhere in the chain
            // gives false. A value passed to the setter is overwritten by the next read.
            get { _showDedicatedIP = AtomModel.dedicatedIP != null && AtomModel.dedicatedIP?.body?.dedicated_ip_detail != null ? !string.IsNullOrEmpty(AtomModel.dedicatedIP?.body?.dedicated_ip_detail.host) : false; return _showDedicatedIP; }
            set
            {
                _showDedicatedIP = value;
                NotifyOfPropertyChange(() => ShowDedicatedIP);
            }
        }
        
        public bool IsShowFilters
        {
            get
            {
                return _isShowFilters;
            }
            set
            {
                _isShowFilters = value;
                NotifyOfPropertyChange(() => IsShowFilters);
                NotifyOfPropertyChange(() => IsShowDialog);
            }
        }

        /// <summary>
        /// True while either the filter panel or the sort options are open. Both setters notify
        /// this property so bindings re-read it.
        /// </summary>
        public bool IsShowDialog => IsShowFilters || IsSortOptionOpen;

        public bool IsSortOptionOpen
        {
            get
            {
                return _isSortOptionOpen;
            }
            set
            {
                _isSortOptionOpen = value;
                NotifyOfPropertyChange(() => IsSortOptionOpen);
                NotifyOfPropertyChange(() => IsShowDialog);
            }
        }

        /// <summary>
        /// Opens the filter panel; IsShowDialog follows through the IsShowFilters setter.
        /// </summary>
        public void ShowFilters()
        {
            IsShowFilters = true;
        }

        /// <summary>
        /// Stored on AtomModel, so the value is shared with any other code reading AtomModel. The
        /// setter runs ProcessFastestServer before notifying the dependent properties, so bindings
        /// see the rebuilt data.
        /// </summary>
        public CountryModel FastestCountry
        {
            get { return AtomModel.FastestCountry; }
            set
            {
                AtomModel.FastestCountry = value;
                ProcessFastestServer();
                NotifyOfPropertyChange(() => FastestCountry);
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => ShowFastestServer);
                NotifyOfPropertyChange(() => HideFastestServer);
            }
        }

        public LocationModel FastestLocation
        {
            get { return AtomModel.FastestLocation; }
            set
            {
                // This is stored on AtomModel first, then FastestModel is rebuilt before bindings
                // are told to refresh. The fastest-server box shows its country.
                AtomModel.FastestLocation = value;
                // Assigning FastestCountry runs its own setter, so ProcessFastestServer and its
                // notifications happen before ProcessFastestLocation. A null location sets
                // FastestCountry to null.
                FastestCountry = value?.Country;
                ProcessFastestLocation();
                NotifyOfPropertyChange(() => FastestLocation);
                NotifyOfPropertyChange(() => FastestModel);
                NotifyOfPropertyChange(() => ShowFastestServer);
                NotifyOfPropertyChange(() => HideFastestServer);
            }
        }

        public bool ShowFastestServer
        {
            get
            {
                // The fastest server is hidden while the loader is shown. The ShowLoader setter
                // notifies both this and HideFastestServer.
                if (FastestLocation != null && !ShowLoader)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Constant: the section itself always shows, and only its content switches through
        /// ShowFastestServer and HideFastestServer.
        /// </summary>
        public bool ShowFastestServerSection
        {
            get
            {
                return true;
            }
        }

        public bool HideDedicatedIP
        {
            get { return DedicatedModel.Count == 0 ? true : false; }

        }
        /// <summary>
        /// Not computed as the inverse of ShowFastestServer: this checks FastestModel.Count, while
        /// that checks FastestLocation. For example, with a location set, an empty FastestModel and
        /// no loader, both read true.
        /// </summary>
        public bool HideFastestServer
        {
            get
            {
                if (FastestModel.Count == 0 || ShowLoader == true)
                    return true;
                else
                    return false;
            }
        }
        public BindableCollection<CityModel> CitiesRecent
        {
            get
            {
                return _citiesRecent;
            }
            set
            {
                _citiesRecent = value;
                NotifyOfPropertyChange(() => CitiesRecent);
            }
        }
        public BindableCollection<CountryModel> FavoriteRecent
        {
            get
            {
                return _favoriteRecent;
            }
            set
            {
                _favoriteRecent = value;
                NotifyOfPropertyChange(() => FavoriteRecent);
            }
        }
        public BindableCollection<LocationModel> FavoriteLocationRecent
        {
            get
            {
                return _favoritelocationRecent;
            }
            set
            {
                _favoritelocationRecent = value;
                NotifyOfPropertyChange(() => FavoriteLocationRecent);
                NotifyOfPropertyChange(() => HideFavorites);
            }
        }
        /// <summary>
        /// True when there are no favorite locations; the FavoriteLocationRecent setter notifies
        /// it.
        /// </summary>
        public bool HideFavorites
        {
            get { return FavoriteLocationRecent.Count == 0 ? true : false; }

        }
        public CountryModel SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                _selectedCountry = value;
                NotifyOfPropertyChange(() => SelectedCountry);
            }
        }
        /// <summary>
        /// Toggling the loader re-evaluates both fastest-server properties, which hide the fastest
        /// server while loading.
        /// </summary>
        public bool ShowLoader
        {
            get { return _showLoader; }
            set
            {
                _showLoader = value;
                NotifyOfPropertyChange(() => ShowLoader);
                NotifyOfPropertyChange(() => HideFastestServer);
                NotifyOfPropertyChange(() => ShowFastestServer);
            }
        }
        public bool IsLocationSearchBarEnabled
        {
            get { return _isLocationSearchBarEnabled; }
            set
            {
                _isLocationSearchBarEnabled = value;
                NotifyOfPropertyChange(() => IsLocationSearchBarEnabled);
            }
        }
        /// <summary>
        /// Only a changed value triggers a search, so assigning the same text twice searches once.
        /// After SearchCountry, Countries, Cities, DockHeight and IsFilter are announced so the
        /// view re-reads the results and layout.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                if (value != filter)
                {
                    filter = value;
                    SearchCountry();

                    NotifyOfPropertyChange(() => Countries);
                    NotifyOfPropertyChange(() => Cities);
                    NotifyOfPropertyChange(() => DockHeight);
                    NotifyOfPropertyChange(() => IsFilter);
                    NotifyOfPropertyChange(() => Filter);
                }
            }
        }

        /// <summary>
        /// A null Filter gives a null length, and the lifted comparison with 0 then yields false.
        /// </summary>
        public bool IsFilter => Filter?.Length > 0;

        /// <summary>
        /// Also notifies ShowBackToCity, and the ShowBackToCity setter notifies ShowCities, so
        /// views bound to either re-read both.
        /// </summary>
        public bool ShowCities
        {
            get { return _showCities; }
            set
            {
                _showCities = value;
                NotifyOfPropertyChange(() => ShowCities);
                NotifyOfPropertyChange(() => ShowBackToCity);
            }
        }
        public bool ShowBackToCity
        {
            get { return _showBackToCity; }
            set
            {
                _showBackToCity = value;
                NotifyOfPropertyChange(() => ShowCities);
                NotifyOfPropertyChange(() => ShowBackToCity);
                NotifyOfPropertyChange(() => ShowCityText);
                NotifyOfPropertyChange(() => ShowLocationsHeading);
            }
        }

        /// <summary>
        /// Both this and ShowCityText are the negation of ShowBackToCity; this one reads the
        /// backing field directly.
        /// </summary>
        public bool ShowLocationsHeading
        {
            get { return !_showBackToCity; }
        }
        public bool ShowCityText
        {
            get { return !ShowBackToCity; }
        }

        public bool ShowCountries
        {
            get { return _showCountries; }
            set
            {
                _showCountries = value;
                NotifyOfPropertyChange(() => ShowCountries);
            }
        }
        public bool ShowFavorites
        {
            get { return _showFavorites; }
            set
            {
                _showFavorites = value;
                NotifyOfPropertyChange(() => ShowFavorites);
            }
        }

        public bool IsShowPingValues
        {
            get { return _isShowPingValues; }
            set
            {
                _isShowPingValues = value;
                NotifyOfPropertyChange(() => IsShowPingValues);
            }
        }

        public string LastPingTime
        {
            get { return _lastPingTime; }
            set
            {
                _lastPingTime = value;
                NotifyOfPropertyChange(() => LastPingTime);
            }
        }

        public string SelectedSortingOption
        {
            get { return _selectedSortingOption; }
            set
            {
                _selectedSortingOption = value;
                NotifyOfPropertyChange(() => SelectedSortingOption);
            }
        }

        /// <summary>
        /// A fixed height of 435 with no search text and 3000 once any text is entered; the Filter
        /// setter notifies this.
        /// </summary>
        public int DockHeight
        {
            get
            {
                return Filter.Length < 1 ? 435 : 3000;
            }
        } 
        #endregion

        bool _P2PServersFilter;
        /// <summary>
        /// Subscribing to the event aggregator here is what routes the handled messages to this
        /// instance. Any exception during setup is swallowed, leaving the remaining members at
        /// their defaults.
        /// </summary>
        public CountriesConnectViewModel(IAtomService atomService, ISentryService sentryService, IEventAggregator events, IMixpanelService mixpanelService, ILogger logger)
        {
            try
            {
                // DisplayName carries an icon path here, with DisplayItemName and AutomationId
                // giving the menu label and automation id.
                DisplayName = $"/assets/hamburger/ic_menu_location.png";
                DisplayItemName = "LOCATIONS";
                AutomationId = "ic_locations_menu";

                _atomService = atomService;
                _sentryService = sentryService;
                _events = events;
                _events.Subscribe(this);
                _mixpanelService = mixpanelService;
                this.logger = logger;
                LastPingTime = Properties.Resources.LastPingPrefix + " " + Properties.Resources.NotAvailable;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on each activation as async void, so every step sits inside the try block and
        /// failures are logged instead of escaping. The order matters: lists are rebuilt and
        /// filters reset before the ping flag, location filters and dedicated IP are applied, and
        /// the search runs last over the rebuilt lists.
        /// </summary>
        protected override async void OnActivate()
        {
            try
            {
                AtomModel.ActiveTab = TabScreen.CONNECT;
                
                // Rebuilds the fastest-server data from the stored AtomModel location before any
                // reload.
                ProcessFastestLocation();

                // A full reload happens only when Common.ReloadLocations is set. The load is
                // awaited so AllServers runs on loaded data.
                if (Common.ReloadLocations)
                {
                    await ViewLoaded();
                    AllServers();
                    
                }

                // Publishes a message with IsError false on the UI thread before the connection
                // target is chosen.
                await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });

                // While a connection is in progress the target is recorded as the connect tab;
                // otherwise it is recorded as the main connect view.
                if (ConnectionStatus.IsConnecting != true)
                {
                    ConnectionStatus.ConnectedTo = ConnectedTo.CONNECTMAIN;
                }
                else
                {
                    ConnectionStatus.ConnectedTo = ConnectedTo.CONNECTTAB;
                }
                // RebindLocation acts only when Countries already has items, so on a first
                // activation without reload it does nothing.
                RebindLocation();
                ResetFilters(false);

                // The two sort options are added only when the dropdown has not been created yet,
                // so repeated activations do not duplicate them.
                if (SortingOptionsDropDown == null)
                {
                    SortingOptionsDropDown = new BindableCollection<string>();

                    SortingOptionsDropDown.Add(Properties.Resources.SortByPopularity);
                    SortingOptionsDropDown.Add(Properties.Resources.SortByAlphabet);
                }

                SortingOptionsDropDown = _sortingOptionsDropDown;
                // Read from settings here and pushed onto every listed item by
                // SelectLocationWithPingValues below.
                IsShowPingValues = Common.UserSettings.IsShowPingValues;

                IsAllServers = Common.UserSettings.AllServers;
                IsP2PServers = Common.UserSettings.P2PServer;
                IsTorServers = Common.UserSettings.TorServer;
                IsVirtualServers = Common.UserSettings.VirtualServer;
                IsQuantumServers = Common.UserSettings.QRServer;
                IsObfuscatedServers = Common.UserSettings.ObfuscatedServer;

                // Runs after the server flags are reloaded; it only adds filters for enabled
                // settings.
                AddToLocationFilters();

                SelectLocationWithPingValues();

                BindDedicatedIp();

                // The Filter setter searches only when the text changes. SearchCountry is
                // therefore called again so the search also runs when the filter was already
                // empty.
                Filter = "";
                SearchCountry();

                base.OnActivate();
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        private void AddToLocationFilters()
        {
            if (AtomModel.locationFilters == null)
                AtomModel.locationFilters = new List<LocationFilter>();

            if (Common.UserSettings.ObfuscatedServer && !AtomModel.locationFilters.Contains(LocationFilter.OBFUSCATED))
            {
                AtomModel.locationFilters.Add(LocationFilter.OBFUSCATED);
            }

            if (Common.UserSettings.P2PServer && !AtomModel.locationFilters.Contains(LocationFilter.P2P))
            {
                AtomModel.locationFilters.Add(LocationFilter.P2P);
            }

            if (Common.UserSettings.QRServer && !AtomModel.locationFilters.Contains(LocationFilter.QUANTUM))
            {
                AtomModel.locationFilters.Add(LocationFilter.QUANTUM);
            }

            if (Common.UserSettings.TorServer && !AtomModel.locationFilters.Contains(LocationFilter.TOR))
            {
                AtomModel.locationFilters.Add(LocationFilter.TOR);
            }

            if (Common.UserSettings.VirtualServer && !AtomModel.locationFilters.Contains(LocationFilter.VIRTUAL))
            {
                AtomModel.locationFilters.Add(LocationFilter.VIRTUAL);
            }
        }

        /// <summary>
        /// Select is lazy, so ToList forces each lambda to run. The lists are discarded; only the
        /// side effect remains, setting ShowPing on every item in the five collections to the
        /// current IsShowPingValues.
        /// </summary>
        private void SelectLocationWithPingValues()
        {
            Countries.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
            LocationsRecent.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
            FavoriteLocationRecent.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
            Cities.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
            DedicatedModel.Select(c => { c.ShowPing = IsShowPingValues; return c; }).ToList();
        }

        /// <summary>
        /// Rebuilds the lists only after an earlier load has filled Countries. The new collections
        /// go through the setters, so bindings and the Hide properties are notified. Countries are
        /// ordered by ascending Rank (ranks 3, 1, 2 become 1, 2, 3). A saved non-blank sort option
        /// is then applied last, so it takes precedence over rank order.
        /// </summary>
        private void RebindLocation()
        {
            if ( Countries.Count > 0 )
            {
                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank).ToList());
                LocationsRecent =  new BindableCollection<LocationModel>(AtomModel.LocationsRecent.ToList());
                FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);

                if(Extensions.IsStringNotNullorEmptyorWhitespace(Common.UserSettings.LastSortedOption))
                {
                    SortLocation(Common.UserSettings.LastSortedOption);
                }
            }
        }

        /// <summary>
        /// Replaces every backing collection by assigning the fields directly, bypassing the
        /// setters. No change notification is raised, so views keep showing the old instances until
        /// those properties are notified.
        /// </summary>
        private void ResetBindableCollection()
        {
            _countries = new BindableCollection<CountryModel>();
            _countriesRecent = new BindableCollection<CountryModel>();
            _citiesRecent = new BindableCollection<CityModel>();
            _locationsRecent = new BindableCollection<LocationModel>();
            _favoriteRecent = new BindableCollection<CountryModel>();
            _favoritelocationRecent = new BindableCollection<LocationModel>();
            _cities = new BindableCollection<CityModel>();
            _dedicatedmodel = new BindableCollection<DedicatedIPModel>();
            _fastestmodel = new BindableCollection<CityModel>();            
        }

        /// <summary>
        /// Awaits the loading routine, then announces ShowDedicatedIP and ShowFastestServer so the
        /// view re-reads them from AtomModel. Search text entered before loading finished is
        /// searched again over the loaded lists.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                await ViewLoaded();                
                
                NotifyOfPropertyChange(() => ShowDedicatedIP);
                NotifyOfPropertyChange(() => ShowFastestServer);

                if(Filter.Length > 0)
                {
                    SearchCountry();
                }

                base.OnViewLoaded(view);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }
    }
}
