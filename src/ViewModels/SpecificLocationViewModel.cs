/*
 * Drives the specific-location picker. ViewLoaded loads countries and cities into the shared
 * AtomModel when they are missing and binds them. BindCity switches from the country list to one
 * country's cities and marks favourites. BackToCountry switches back. Setting Filter runs
 * SearchCountry, which shows both lists narrowed by name. MakeCountrySelection and
 * MakeCitySelection save the choice as the auto-connect location, publish it on the event
 * aggregator and close the view. The ShowCountries, ShowCities and ShowBackToCity flags are shared
 * by all these paths, and ShowCityText is derived from them.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PelvaTec.Entity.Models;
using Extension = PelvaTec.App.Extension.Extension;
using Common = PelvaTec.App.Common;
using ConnectionStatus = PelvaTec.App.Models.ConnectionStatus;
using OnSelectSpecificLocation = PelvaTec.App.Models.OnSelectSpecificLocation;
using PelvaTec.Service.Helper;

namespace PelvaTec.App.ViewModels
{
    public class SpecificLocationViewModel : ConnectionStatus
    {
        #region Fields

        private Service.Contracts.ISentryService _sentryService;
        private Service.Contracts.IMixpanelService _mixpanelService;

        private Service.Contracts.IDialerToServerService _dialerToServerService;
        private Service.Contracts.IAtomService _atomService;
        private IEventAggregator _events;
        private CountriesConnectViewModel _countriesConnectViewModel;

        /// <summary>
        /// Remembered by BindCity so SearchCountry can rebuild the same country's cities when the
        /// filter is cleared.
        /// </summary>
        private CountryModel _selectedCountry;

        private BindableCollection<CountryModel> _countries = new BindableCollection<CountryModel>();
        private BindableCollection<CityModel> _cities = new BindableCollection<CityModel>();

        private SettingsViewModel _settingsViewModel;

        private bool _isLoading = false;
        private bool _OnLoad = false;
        private bool _showCities;
        /// <summary>
        /// Starts true so the country list is visible before any drill-down.
        /// </summary>
        private bool _showCountries = true;

        private bool _isCloseAble;
        /// <summary>
        /// ShowCityText is its inverse, so this setter notifies both along with ShowCities.
        /// </summary>
        private bool _showBackToCity;

        #endregion Fields

        #region Constructor

        public SpecificLocationViewModel(
            IEventAggregator events,
            SettingsViewModel settingsViewModel,
            CountriesConnectViewModel countriesConnectViewModel,
            Service.Contracts.IAtomService atomService,
            Service.Contracts.ISentryService sentryService,
            Service.Contracts.IMixpanelService mixpanelService,
            Service.Contracts.IDialerToServerService dialerToServerService
            )
        {
            _sentryService = sentryService;
            _mixpanelService = mixpanelService;
            _dialerToServerService = dialerToServerService;
            _atomService = atomService;
            _countriesConnectViewModel = countriesConnectViewModel;
            _settingsViewModel = settingsViewModel;
            _events = events;
        }

        #endregion Constructor

        #region Properties

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public bool OnLoad
        {
            get { return _OnLoad; }
            set
            {
                _OnLoad = value;
                NotifyOfPropertyChange(() => OnLoad);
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

        public bool ShowCities
        {
            get { return _showCities; }
            set
            {
                _showCities = value;
                NotifyOfPropertyChange(() => ShowCities);
                // ShowBackToCity is notified too because views bound to it are re-read together
                // with the city list.
                NotifyOfPropertyChange(() => ShowBackToCity);
            }
        }

        public bool IsCloseAble
        {
            get { return _isCloseAble; }
            set
            {
                _isCloseAble = value;
                NotifyOfPropertyChange(() => IsCloseAble);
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
            }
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

        public bool ShowCityText
        {
            // Computed, with no backing field; it changes only through the ShowBackToCity setter's
            // notification.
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
        private string filter = "";

        /// <summary>
        /// Only an actual change acts: it runs the search, then tells bindings to re-read
        /// Countries, Cities, DockHeight and IsFilter.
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
                }
            }
        }

        public int DockHeight
        {
            get
            {
                // The threshold matches SearchCountry: filters of 0 or 1 character keep the
                // compact 435 height, and 2 or more switch to 1000 because both lists may be
                // shown.
                if (Filter.Length < 2)
                    return 435;

                else
                    return 1000;

            }
        }
        public bool IsFilter
        {
            get
            {
                // True for any non-empty text, including a single character that SearchCountry
                // does not yet search on.
                if (Filter?.Length > 0)
                    return true;
                else return false;
            }
        }
        #endregion Properties

        #region Methods

        protected override async void OnActivate()
        {
            try
            {
                // Rebuilds only when a list is already bound, and orders it by Rank; the first
                // fill, ordered by Name, happens in ViewLoaded.
                if (Countries.Count > 0)
                {
                    Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));
                }

                base.OnActivate();
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
           

        }

        private void ResetBindableCollection()
        {
            // Assigns the backing fields directly, so no change notification is raised and bound
            // views keep showing the old collections.
            _countries = new BindableCollection<CountryModel>();
            _cities = new BindableCollection<CityModel>();
        }
      
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                // ViewLoaded is async void and is not awaited, so base.OnViewLoaded runs as soon
                // as ViewLoaded reaches its first await.
                ViewLoaded();
                base.OnViewLoaded(view);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        public async void ViewLoaded()
        {
            try
            {
                // The shared lists are fetched only when no countries are cached, so later
                // openings reuse AtomModel without a service call.
                if (AtomModel.Countries == null || AtomModel.Countries.Count == 0)
                {
                    IsLoading = true;
                    // The chained assignment sets OnLoad to true; the ProgressRing created here is
                    // not kept.
                    OnLoad = new ProgressRing().IsActive = true;

                    // Cities are fetched first, and the countries call's continuation stores its
                    // result in AtomModel before the await completes.
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol("");
                    await _atomService.GetCountriesWithPingByProtocol("").ContinueWith(result => { AtomModel.Countries = result.Result; });
                }

                // Countries are ordered by Name here but by Rank in OnActivate and SearchCountry.
                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Name));
                Cities = new BindableCollection<CityModel>(AtomModel.Cities);

                IsLoading = false;
                OnLoad = new ProgressRing().IsActive = false;
            }
            catch (Exception ex)
            {
                // Loading flags are cleared on failure as well, so the spinner does not stay on.
                IsLoading = false;
                OnLoad = new ProgressRing().IsActive = false;
                _sentryService.LoggingException(ex);
            }
        }

        public async void BindCity(CountryModel country)
        {
            try
            {
                // A null country only sets the status text to the select-country resource and
                // leaves the view unchanged.
                if (country == null)
                {
                    ConnectionStatus.CurrentStatus = PelvaTec.App.Properties.Resources.SelectCountry;
                    return;
                }

                // The drill-down is skipped entirely while a connection attempt is in progress.
                if (AtomModel.IsConnecting == false)
                {
                    ShowCities = true; ShowCountries = false;
                    // Cities are matched to the country by CountrySlug. A null AtomModel.Cities
                    // gives null here and is handled like no match.
                    var cities = AtomModel.Cities?.Where(x => x.CountrySlug == country.CountrySlug).ToList();
                    if (cities == null || cities.Count == 0)
                    {
                        cities = new List<CityModel>();
                        // cities was just set to a new list, so this always takes the second
                        // branch and Cities becomes empty.
                        Cities = cities == null
                              ? new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Name))
                              : new BindableCollection<CityModel>();
                    }

                    else
                    {
                        Cities = new BindableCollection<CityModel>(cities.OrderBy(x => x.Name));
                    }

                    #region Favourites

                    // Each city is flagged favourite when Common.lstFavoriteLocation holds an
                    // entry with the same Name and IsCity set; a country favourite with that name
                    // does not count.
                    foreach (var city in Cities)
                    {
                        CityModel ct = Cities.FirstOrDefault(x => x.Name == city.Name);
                        LocationModel fav = Common.lstFavoriteLocation.Where(x => x.Name == ct.Name && x.IsCity)?.FirstOrDefault();

                        if (fav?.IsCity == true)
                        {
                            ct.FavImgSource = PelvaTec.App.Properties.Resources.FavoriteIconSelected;
                            ct.IsFavorite = true;
                        }
                        else
                        {
                            ct.FavImgSource = PelvaTec.App.Properties.Resources.FavoriteIconUnSelected;
                            ct.IsFavorite = false;
                        }
                    }
                    #endregion
                    SelectedCountry = country;
                    // Set after SelectedCountry so the back button shows only once the country is
                    // known.
                    ShowBackToCity = true;

                    // Sends the "app_cities_viewed" event with the viewed country's name added to
                    // the standard property set.
                    var dictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
                    dictionary.Add("country", SelectedCountry.Name);
                    _mixpanelService.FireEvent("app_cities_viewed", AtomModel.HostingID, dictionary);
                }

            }
            catch (Exception ex)
            {
                // Any failure during drill-down resets both ConnectionStatus and AtomModel to
                // disconnected, with ConnectedTo set to None.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                _sentryService.LoggingException(ex);
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.None;
                ConnectedTo = Entity.Enums.ConnectedTo.None;
            }
        }
        public void BackToCountry()
        {
            try
            {
                ShowCities = false;
                ShowBackToCity = false;
                ShowCountries = true;
                // Uses an empty model rather than null, so SelectedCountry keeps a non-null value
                // after going back.
                SelectedCountry = new CountryModel();
            }
            catch (Exception Ex)
            {
                _sentryService.LoggingException(Ex);
            }
        }

        private void SearchCountry()
        {
            try
            {
                // Nothing happens unless both shared lists have items. A null list throws here and
                // the exception is logged.
                if (AtomModel.Countries.Any() && AtomModel.Cities.Any())
                {
                    // Execute only when length is 2 or more and Cities And Country have some data
                    if (Filter.Length >= 2)
                    {
                        // Matching is a case-insensitive substring test on Name. Countries are
                        // ordered by Rank, and cities by latency with 0 moved last, for example
                        // latencies 40, 0, 12 become 12, 40, 0.
                        Countries = new BindableCollection<CountryModel>(
                            AtomModel.Countries.Where(x => x.Name.ToLower().Contains(Filter.ToLower()))
                            .OrderBy(x => x.Rank)
                            );

                        Cities = new BindableCollection<CityModel>(
                            AtomModel.Cities.Where(x => x.Name.ToLower().Contains(Filter.ToLower()))
                            .OrderBy(x => x.Latency == 0)
                            .ThenBy(x => x.Latency)
                            );

                        // Both lists are shown during a search and the back button is hidden,
                        // whether or not a country had been opened.
                        ShowCountries = true;
                        ShowCities = true;
                        ShowBackToCity = false;
                    }
                    else if (Filter.Length < 2)
                    {
                        // When the filter drops below 2 characters while one country's cities are
                        // open, BindCity rebuilds that country's cities. Otherwise the full
                        // country list returns, ordered by Rank.
                        if (ShowCities && !ShowCountries)
                        {
                            BindCity(SelectedCountry);
                        }
                        else
                        {
                            ShowCities = false;

                            // Execute only when length is less than 2 and Cities And Country have some data
                            Countries = new BindableCollection<CountryModel>(
                                AtomModel.Countries.OrderBy(x => x.Rank)
                                );
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _sentryService.LoggingException(Ex);
            }
        }

        public async void MakeCountrySelection(CountryModel country)
        {
            if (country != null)
            {
                LocationModel tempLocation = new LocationModel();

                // Copies the country's properties into a new LocationModel, so the saved setting
                // does not share the list item.
                Extension.Extension.CopyProperties(country, tempLocation);
                Common.UserSettings.AutoConnectSelectedLocation = new LocationModel();
                Common.UserSettings.AutoConnectSelectedLocation = tempLocation;

                // Settings are saved, with resetProtocol set, before the selection is published,
                // so receivers of the event read the stored value.
                Common.SaveSettings(resetProtocol: true);

                await _events.PublishOnUIThreadAsync(new OnSelectSpecificLocation()
                {
                    SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.DisplayNameWithSlug

                });
                // Closes with a true dialog result after the event has been published on the UI
                // thread.
                TryClose(true);
            }
        }

        public async void MakeCitySelection(CityModel city)
        {
            if (city != null)
            {
                LocationModel tempLocation = new LocationModel();
                Extension.Extension.CopyProperties(city, tempLocation);

                Common.UserSettings.AutoConnectSelectedLocation = new LocationModel();
                Common.UserSettings.AutoConnectSelectedLocation = tempLocation;

                if (Common.UserSettings.AutoConnectSelectedLocation != null)
                {
                    // The only difference from MakeCountrySelection: the saved location is flagged
                    // as a city.
                    Common.UserSettings.AutoConnectSelectedLocation.IsCity = true;
                }

                Common.SaveSettings(resetProtocol: true);

                await _events.PublishOnUIThreadAsync(new OnSelectSpecificLocation()
                {
                    SelectedLocation = Common.UserSettings.AutoConnectSelectedLocation.DisplayNameWithSlug
                });
                TryClose(true);
            }
        }

        /// <summary>
        /// Closes with a true dialog result even though nothing is selected.
        /// </summary>
        public void CloseView()
        {
            TryClose(true);
        }

        #endregion Methods
    }
}
