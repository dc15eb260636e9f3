/*
 * Toggles a location in and out of the shared favorites list and keeps every view of that location
 * consistent: the Cities, Countries and recent-location models, the bound favorites and recent
 * collections, and the fastest-server card. MarkRemoveFavorites is the entry point. It stamps the
 * location with the currently active location filters through ApplyFilter, adds the location to
 * Common.lstFavoriteLocation or moves it to Common.PendingRemoveFavoriteList, and copies the
 * resulting star state into AtomModel's lists by name. It then calls ProcessFastestLocation and
 * saves the favorites. CheckFilterForFavIcon decides whether a country shows the star by comparing
 * the filter flags recorded on a favorite with the filters active now.
 */
namespace PelvaTec.App.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Caliburn.Micro;
    using PelvaTec.App.Extension;
    using PelvaTec.App.Infrastructure;
    using PelvaTec.App.Models;
    using PelvaTec.App.PelvaTecService;
    using PelvaTec.App.Views;
    using PelvaTec.Entity.Enums;
    using PelvaTec.Entity.Models;
    using PelvaTec.Service;
    using PelvaTec.Service.Helper;
    using PelvaTec.Service.Models;
    using PelvaTec.Service.Services;
    using Sentry;

    /// <summary>
    /// Class of CountriesConnectViewModel
    /// </summary>
    public partial class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        /// <summary>
        /// Mark the favorite countries and cities
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        /// <param name="source">Source Title</param>
        public void MarkRemoveFavorites(LocationModel location, string source)
        {
            // Any exception ends the method with no message to the user and is reported to
            // Sentry, so the steps after the failing one, including saving the favorites, do not
            // run.
            try
            {
                // A null list is created first, so the count test below is true only for an
                // existing, non-empty list.
                if (Common.lstFavoriteLocation == null)
                {
                    Common.lstFavoriteLocation = new List<LocationModel>();
                }

                // Locations toggled from the recent list keep the filter flags they already carry.
                // Any other source restamps the flags from the filters active right now, and those
                // flags are later used to find the matching recent entry.
                if (source != "Recent")
                {
                    this.ApplyFilter(location);
                }

                if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                {
                    // The lookup is by Name only, so a favorite whose filter flags differ still
                    // counts as a match and is removed. If several favorites share the name, only
                    // the first one is removed.
                    var existingFavorite = Common.lstFavoriteLocation.Where(x => x.Name == location.Name).FirstOrDefault();
                    if (existingFavorite != null)
                    {
                        location.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                        location.IsFavorite = false;
                        if (Common.PendingRemoveFavoriteList == null)
                        {
                            Common.PendingRemoveFavoriteList = new List<LocationModel>();
                        }

                        // The removed entry is kept in the pending list so that
                        // CheckFilterForFavIcon can keep it unstarred until the changes are
                        // applied.
                        Common.PendingRemoveFavoriteList.Add(existingFavorite);
                        Common.lstFavoriteLocation.Remove(existingFavorite);
                    }
                    else
                    {
                        location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                        location.IsFavorite = true;
                        // ProtocolSupported is true only when the location's CountrySlug appears
                        // in AtomModel.Countries.
                        if (AtomModel.Countries.Any(x => x.CountrySlug == location.CountrySlug))
                        {
                            location.ProtocolSupported = true;
                        }
                        else
                        {
                            location.ProtocolSupported = false;
                        }

                        Common.lstFavoriteLocation.Add(location);
                        // The analytics event is sent only when a favorite is added, never when
                        // one is removed. It records the name, whether the location is a city or a
                        // country, and the source passed in.
                        Dictionary<string, object> MixPanelPropertyfavorite = new MixpanelProperties().MixPanelPropertiesDictionary;
                        MixPanelPropertyfavorite.Add("name", location.Name);
                        MixPanelPropertyfavorite.Add("type", location.IsCity ? "City" : "Country");
                        MixPanelPropertyfavorite.Add("via", source);
                        this._mixpanelService.FireEvent(MixpanelEvents.app_mark_favorite, AtomModel.HostingID, MixPanelPropertyfavorite);
                    }
                }
                else
                {
                    // With no favorites yet, the toggle can only add. This branch repeats the add
                    // path above without the duplicate lookup.
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                    location.IsFavorite = true;
                    if (AtomModel.Countries.Any(x => x.CountrySlug == location.CountrySlug))
                    {
                        location.ProtocolSupported = true;
                    }
                    else
                    {
                        location.ProtocolSupported = false;
                    }

                    Common.lstFavoriteLocation.Add(location);
                    Dictionary<string, object> MixPanelPropertyfavorite = new MixpanelProperties().MixPanelPropertiesDictionary;
                    MixPanelPropertyfavorite.Add("name", location.Name);
                    MixPanelPropertyfavorite.Add("type", location.IsCity ? "City" : "Country");
                    MixPanelPropertyfavorite.Add("via", source);
                    this._mixpanelService.FireEvent(MixpanelEvents.app_mark_favorite, AtomModel.HostingID, MixPanelPropertyfavorite);
                }

                // The star state is copied to the first city or country with the same name. A name
                // with no entry in AtomModel is skipped silently.
                if (location.IsCity)
                {
                    if (AtomModel.Cities.Any(x => x.Name == location.Name))
                    {
                        AtomModel.Cities.FirstOrDefault(x => x.Name == location.Name).FavImgSource = location.FavImgSource;
                        AtomModel.Cities.FirstOrDefault(x => x.Name == location.Name).IsFavorite = location.IsFavorite;

                        // The visible city list is rebuilt only when the toggled city belongs to
                        // the country currently selected, so the new star shows there at once.
                        if (SelectedCountry != null && SelectedCountry.CountrySlug == location.CountrySlug)
                        {
                            var ListLocationCity = AtomModel.Cities?.Where(x => x.CountrySlug == location.CountrySlug).ToList();
                            // OrderBy(Latency == 0) puts false before true, so unmeasured cities
                            // go last and the rest are sorted by rising latency. For example,
                            // latencies 40, 0 and 15 are shown as 15, 40, 0.
                            this.Cities = new BindableCollection<CityModel>(ListLocationCity.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));
                        }
                    }
                }
                else
                {
                    if (AtomModel.Countries.Any(x => x.Name == location.Name))
                    {
                        AtomModel.Countries.FirstOrDefault(x => x.Name == location.Name).FavImgSource = location.FavImgSource;
                        AtomModel.Countries.FirstOrDefault(x => x.Name == location.Name).IsFavorite = location.IsFavorite;
                    }
                }

                // A recent entry matches only when its name and all five filter flags equal those
                // of the location. The flags are nullable, so null equals only null: a flag of
                // false does not match a flag of null.
                if (AtomModel.LocationsRecent.Any(x => x.Name == location.Name && (x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter)))
                {
                    AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == location.Name && (x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter)).FavImgSource = location.FavImgSource;
                    AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == location.Name && (x.AddedWithObfFilter == location.AddedWithObfFilter && x.AddedWithP2pFilter == location.AddedWithP2pFilter && x.AddedWithQRFilter == location.AddedWithQRFilter && x.AddedWithTorFilter == location.AddedWithTorFilter && x.AddedWithVirtualFilter == location.AddedWithVirtualFilter)).IsFavorite = location.IsFavorite;
                }

                // The bound collections below are new BindableCollection copies of the lists, so
                // the UI picks up the changed membership. FavoritesCount is stored as text.
                this.ResetFilters(false);
                this.FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);
                this.FavoritesCount = this.FavoriteLocationRecent.Count.ToString();
                this.LocationsRecent = new BindableCollection<LocationModel>(AtomModel.LocationsRecent);
                // The country search is re-run only while the city pane is shown and no country
                // with a slug is selected.
                if (ShowCities)
                {
                    if (SelectedCountry == null || string.IsNullOrEmpty(SelectedCountry.CountrySlug))
                    {
                        this.SearchCountry();
                    }
                }

                // The fastest card is refreshed here, so its star also reflects the toggle. The
                // favorites are saved last, and only if no earlier step threw.
                this.ProcessFastestLocation();
                Common.SaveFavorites();
            }
            catch (Exception ex)
            {
                this._sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// The Apply Filter Propoerties.
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        private void ApplyFilter(LocationModel location)
        {
            // As in the CountryModel and CityModel overloads, the flags are cleared first, so
            // with no active filter all five end up null; ActiveFiltersWhenAdded then stays as it
            // was.
            location.AddedWithObfFilter = null;
            // All five flags start as null and are only ever set to true below, never to false.
            // With no active filters, all five stay null.
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;
            // An empty or null filter list leaves the flags null and skips the
            // ActiveFiltersWhenAdded update.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                // The two if/else chains are independent. Each filter value matches at most one
                // branch, so every active filter sets its own flag. For example, active filters
                // Tor and P2P give AddedWithP2pFilter = true and AddedWithTorFilter = true, and
                // the other three flags stay null.
                foreach (LocationFilter item in AtomModel.locationFilters)
                {
                    if (item == LocationFilter.ObfuscationFilter)
                    {
                        location.AddedWithObfFilter = true;
                    }
                    else if (item == LocationFilter.P2PFilter)
                    {
                        location.AddedWithP2pFilter = true;
                    }
                    else if (item == LocationFilter.QRFilter)
                    {
                        location.AddedWithQRFilter = true;
                    }
                    if (item == LocationFilter.TorFilter)
                    {
                        location.AddedWithTorFilter = true;
                    }
                    else if (item == LocationFilter.VirtualFilter)
                    {
                        location.AddedWithVirtualFilter = true;
                    }
                }

                // The active filters are recorded only when at least one filter is on.
                location.ActiveFiltersWhenAdded = new List<LocationFilter>();
                location.ActiveFiltersWhenAdded = AtomModel.locationFilters;
            }
        }

        /// <summary>
        /// The Apply Filter Propoerties.
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        private void ApplyFilter(CountryModel location)
        {
            // Same flag stamping as the LocationModel overload: every flag is cleared to null,
            // then set to true for each active filter. This overload does not record
            // ActiveFiltersWhenAdded.
            location.AddedWithObfFilter = null;
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;

            // With no active filters, every flag stays null.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (LocationFilter item in AtomModel.locationFilters)
                {
                    if (item == LocationFilter.ObfuscationFilter)
                    {
                        location.AddedWithObfFilter = true;
                    }
                    else if (item == LocationFilter.P2PFilter)
                    {
                        location.AddedWithP2pFilter = true;
                    }
                    else if (item == LocationFilter.QRFilter)
                    {
                        location.AddedWithQRFilter = true;
                    }
                    if (item == LocationFilter.TorFilter)
                    {
                        location.AddedWithTorFilter = true;
                    }
                    else if (item == LocationFilter.VirtualFilter)
                    {
                        location.AddedWithVirtualFilter = true;
                    }
                }
            }
        }

        /// <summary>
        /// The Apply city Filter Propoerties.
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        private void ApplyFilter(CityModel location)
        {
            // City counterpart of the CountryModel overload: every flag is cleared to null, then
            // set to true for each active filter, and ActiveFiltersWhenAdded is not set.
            location.AddedWithObfFilter = null;
            location.AddedWithP2pFilter = null;
            location.AddedWithQRFilter = null;
            location.AddedWithTorFilter = null;
            location.AddedWithVirtualFilter = null;
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (LocationFilter item in AtomModel.locationFilters)
                {
                    if (item == LocationFilter.ObfuscationFilter)
                    {
                        location.AddedWithObfFilter = true;
                    }
                    else if (item == LocationFilter.P2PFilter)
                    {
                        location.AddedWithP2pFilter = true;
                    }
                    else if (item == LocationFilter.QRFilter)
                    {
                        location.AddedWithQRFilter = true;
                    }
                    if (item == LocationFilter.TorFilter)
                    {
                        location.AddedWithTorFilter = true;
                    }
                    else if (item == LocationFilter.VirtualFilter)
                    {
                        location.AddedWithVirtualFilter = true;
                    }
                }
            }
        }

        /// <summary>
        /// The Check Filter Propoerties.
        /// </summary>
        /// <param name="location">
        /// The location.
        /// </param>
        /// <param name="favmodel">
        /// The favModel.
        /// </param>
        /// <param name="IsForPendingItemRemoval">
        /// The isPendingRemoval.
        /// </param>
        private void CheckFilterForFavIcon(CountryModel location, LocationModel favmodel, bool IsForPendingItemRemoval)
        {
            // The result depends on whether any filter is active now. With filters on, it compares
            // the favorite against those filters. With none on, it accepts only favorites that
            // were added with no filters.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                // For an entry waiting to be removed, equal flags on both models mean the method
                // returns early, and the country's current star and icon are left as they are.
                if (IsForPendingItemRemoval)
                {
                    if (favmodel.AddedWithObfFilter == location.AddedWithObfFilter &&
                        favmodel.AddedWithP2pFilter == location.AddedWithP2pFilter &&
                        favmodel.AddedWithQRFilter == location.AddedWithQRFilter &&
                        favmodel.AddedWithTorFilter == location.AddedWithTorFilter &&
                        favmodel.AddedWithVirtualFilter == location.AddedWithVirtualFilter)
                    {
                        // Do not show as favorite item (icon will yellow) because its already saved in temporary list for pending deletion (until applied changes)
                        return;
                    }
                }
                // A pending-removal entry whose flags differ always falls into the else branch and
                // is shown unstarred. Otherwise the star depends on IsAddedWithFilters against the
                // current filters.
                if (!IsForPendingItemRemoval && favmodel.IsAddedWithFilters(AtomModel.locationFilters))
                {
                    location.IsFavorite = true;
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                }
                else
                {
                    location.IsFavorite = false;
                    location.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                }
            }
            else
            {
                // A flag counts as unset when it is false or null. For example, a favorite added
                // while only the Tor filter was on has AddedWithTorFilter true, so it shows
                // unstarred while no filter is active. In this branch IsForPendingItemRemoval is
                // not consulted.
                if ((favmodel.AddedWithVirtualFilter == false ||
                    favmodel.AddedWithVirtualFilter == null) &&
                    (favmodel.AddedWithTorFilter == false ||
                    favmodel.AddedWithTorFilter == null) &&
                    (favmodel.AddedWithQRFilter == false ||
                    favmodel.AddedWithQRFilter == null) &&
                    (favmodel.AddedWithP2pFilter == false ||
                    favmodel.AddedWithP2pFilter == null) &&
                    (favmodel.AddedWithObfFilter == false ||
                    favmodel.AddedWithObfFilter == null))
                {
                    location.IsFavorite = true;
                    location.FavImgSource = Properties.Resources.FavoriteIconSelected;
                }
                else
                {
                    location.IsFavorite = false;
                    location.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                }
            }
        }

        /// <summary>
        /// Processes the fastest server.
        /// </summary>
        public void ProcessFastestServer()
        {
            // The fastest country's favorite state and latency are refreshed from the live entry
            // with the same name in AtomModel.Countries.
            if (AtomModel.Countries != null && AtomModel.Countries.Count > 0 && this.FastestCountry != null)
            {
                var matchingCountry = AtomModel.Countries.Where(x => x.Name == this.FastestCountry.Name).FirstOrDefault();
                if (matchingCountry != null)
                {
                    if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                    {
                        var FavoriteModel = Common.lstFavoriteLocation?.Where(x => x.Name == matchingCountry.Name)?.FirstOrDefault();
                        if (FavoriteModel != null)
                        {
                            // Membership in the favorites list can only set IsFavorite to true
                            // here. A country missing from the list keeps whatever IsFavorite
                            // value it already had.
                            matchingCountry.IsFavorite = true;
                        }
                    }

                    this.FastestCountry.Latency = matchingCountry.Latency;
                    if (matchingCountry.IsFavorite)
                    {
                        this.FastestCountry.FavImgSource = Properties.Resources.FavoriteIconSelected;
                        this.FastestCountry.IsFavorite = true;
                        // The static ConnectionStatus.IsFavorite is overwritten as well, so it
                        // follows whichever fastest entry was processed last.
                        ConnectionStatus.IsFavorite = true;
                    }
                    else
                    {
                        this.FastestCountry.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                        this.FastestCountry.IsFavorite = false;
                        ConnectionStatus.IsFavorite = false;
                    }
                }
            }

            // The card collection holds the FastestLocation city, not FastestCountry. It has one
            // item, or none when FastestLocation is null.
            this._fastestmodel = new BindableCollection<CityModel>();
            List<CityModel> fastestCities = new List<CityModel>();
            if (this.FastestLocation != null)
            {
                fastestCities.Add(this.FastestLocation.City);
            }

            this.FastestModel = new BindableCollection<CityModel>(fastestCities);
            // The Select is run for its side effect, setting ShowPing from the user setting.
            // ToList forces the deferred query to run, so without it no item would be updated.
            this.FastestModel.Select(c =>
            {
                c.ShowPing = Common.UserSettings.IsShowPingValues;
                return c;
            }).ToList();

            // The status area shows the fastest country only while there is no connection and no
            // connection attempt. The outer condition already requires FastestCountry to be
            // non-null, so the inner check takes its first branch.
            if (!AtomModel.IsConnected && !AtomModel.IsConnecting && this.FastestCountry != null)
            {
                StatusModel locModel = new StatusModel();
                locModel.Country = this.FastestCountry.Name;
                locModel.CurrentStatus = Entity.Enums.CurrentStatus.Disconnect;
                locModel.IsFavorite = this.FastestCountry.IsFavorite;
                if (this.FastestCountry != null)
                {
                    locModel.IsFastestServerAvailable = true;
                    locModel.Flag = FastestCountry.Flag;
                }
                else
                {
                    locModel.IsFastestServerAvailable = false;
                }

                this.SetCountryCityFlag(locModel);
            }
        }

        /// <summary>
        /// Processes the fastest server.
        /// </summary>
        public void ProcessFastestLocation()
        {
            // This does the same as ProcessFastestServer, but for FastestLocation's city, matched
            // by name in AtomModel.Cities.
            if (AtomModel.Cities != null && AtomModel.Cities.Count > 0 && this.FastestLocation != null)
            {
                var matchingCity = AtomModel.Cities.Where(x => x.Name == this.FastestLocation.City.Name).FirstOrDefault();
                if (matchingCity != null)
                {
                    if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                    {
                        var FavoriteModel = Common.lstFavoriteLocation?.Where(x => x.Name == matchingCity.Name)?.FirstOrDefault();
                        if (FavoriteModel != null)
                        {
                            // As with countries, favorites membership can only set the city's
                            // IsFavorite to true, never back to false.
                            matchingCity.IsFavorite = true;
                        }
                    }

                    // The live city's latency and star are copied onto FastestLocation.City, which
                    // is the object shown on the fastest card.
                    this.FastestLocation.City.Latency = matchingCity.Latency;
                    if (matchingCity.IsFavorite)
                    {
                        this.FastestLocation.City.FavImgSource = Properties.Resources.FavoriteIconSelected;
                        this.FastestLocation.City.IsFavorite = true;
                        // The shared static favorite flag is set from the city here, replacing any
                        // value set by ProcessFastestServer.
                        ConnectionStatus.IsFavorite = true;
                    }
                    else
                    {
                        this.FastestLocation.City.FavImgSource = Properties.Resources.FavoriteIconUnSelected;
                        this.FastestLocation.City.IsFavorite = false;
                        ConnectionStatus.IsFavorite = false;
                    }
                }
            }

            this._fastestmodel = new BindableCollection<CityModel>();
            List<CityModel> fastestCities = new List<CityModel>();
            if (this.FastestLocation != null)
            {
                fastestCities.Add(this.FastestLocation.City);
            }

            // This is rebuilt on every call, so the card always holds the current FastestLocation
            // city and the ping-visibility setting is applied again.
            this.FastestModel = new BindableCollection<CityModel>(fastestCities);
            this.FastestModel.Select(c =>
            {
                c.ShowPing = Common.UserSettings.IsShowPingValues;
                return c;
            }).ToList();

            // When disconnected and not connecting, the status model takes its country name from
            // FastestLocation.Name and its city name from FastestLocation.City.Name. Its favorite
            // flag comes from FastestLocation itself, not from its City.
            if (!AtomModel.IsConnected && !AtomModel.IsConnecting && this.FastestLocation != null)
            {
                StatusModel locModel = new StatusModel();
                locModel.Country = this.FastestLocation.Name;
                locModel.City = this.FastestLocation.City.Name;
                locModel.CurrentStatus = Entity.Enums.CurrentStatus.Disconnect;
                locModel.IsFavorite = this.FastestLocation.IsFavorite;
                if (this.FastestLocation != null)
                {
                    locModel.IsFastestServerAvailable = true;
                    locModel.Flag = FastestLocation.Flag;
                }
                else
                {
                    locModel.IsFastestServerAvailable = false;
                }

                this.SetCountryCityFlag(locModel);
            }
        }
    }
}
