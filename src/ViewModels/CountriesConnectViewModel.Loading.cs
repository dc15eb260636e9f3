/*
 * Loads the location screen's data when its view has finished loading. It first decides whether
 * the cached countries are stale, and if so refetches cities and pinged countries for the selected
 * protocol. From those it rebuilds recent locations, favourites and the bound collections. Static
 * state in Common (login reply, user settings, favourites, reload flags) and in AtomModel
 * (countries, cities, channels, recents, protocol and filters) is read and rewritten here, so the
 * next load starts from what this one stored. After the optional refetch, dedicated IP, fastest
 * location, ping selection, sorting and filters are applied again on every load, and any exception
 * goes to _sentryService.
 */
using Caliburn.Micro;
using PelvaTec.App.Extension;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserInterface;
using PelvaTec.App.ViewModels.Popups;
using PelvaTec.Core;
using PelvaTec.Core.Interfaces;
using PelvaTec.Descifrar;
using PelvaTec.Entity;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using Sentry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.CodeDom;
using MahApps.Metro.Controls;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Interop;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus,
      IHandle<OnUpdateDedicatedIP>,
      IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        /// <summary>
        /// Called When View Loads Completely.
        /// </summary>
        public async Task ViewLoaded()
        {
            try
            {
                // Without a login reply body the user is treated as freemium, because the
                // null-coalescing default is true.
                IsFreemium = Common.loginReply?.body?.IsFreemium ?? true;
                logger.Info("CountriesConnect ViewLoaded - Start Time: " + System.DateTime.Now);
                // ShowLoader is true for the whole load. The search bar at the next line is only
                // enabled while ShowLoader is false.
                ShowLoader = new ProgressRing().IsActive = true;
                IsLocationSearchBarEnabled = !ShowLoader;
                // These start empty, and a requested reload binds them below, so the lists shown
                // during a reload stay empty until the continuation replaces them.
                var _tempCities = new List<CityModel>();
                var _tempCountries = new List<CountryModel>();

                // A refetch happens in any of four cases: nothing is cached; the displayed
                // Countries count differs from the number of cached countries whose lower-cased
                // name contains the lower-cased Filter; a reload was requested; or no load has
                // completed yet. Example: with 60 cached countries, Filter "land" matches 4 of
                // them but 7 are displayed, and 4 != 7 forces a refetch. The null test must come
                // first because the later checks read AtomModel.Countries, and Filter must be
                // non-null because it is lower-cased.
                if ((AtomModel.Countries == null || AtomModel.Countries.Count == 0
                        || AtomModel.Countries.Count(x => x.Name.ToLower().Contains(Filter.ToLower())) != Countries.Count || Common.ReloadLocations || !Common.HasCountriesLoaded))
                {
                    logger.Info("CountriesConnect ViewLoaded - Start Time: " + System.DateTime.Now);
                    // A requested reload first empties every bound list and the fastest and
                    // dedicated collections, so stale entries are not shown while new data is
                    // fetched.
                    if (Common.ReloadLocations)
                    {
                        logger.Info("CountriesConnect ViewLoaded - Inside Common Reload Locations - Start Time: " + System.DateTime.Now);
                        ResetBindableCollection();
                        NotifyOfPropertyChange(() => ShowFastestServer);
                        FastestModel = new BindableCollection<CityModel>(new List<CityModel>());
                        NotifyOfPropertyChange(() => ShowDedicatedIP);
                        DedicatedModel = new BindableCollection<DedicatedIPModel>(new List<DedicatedIPModel>());
                        FavoriteLocationRecent = new BindableCollection<LocationModel>(new List<LocationModel>());
                        LocationsRecent = new BindableCollection<LocationModel>(new List<LocationModel>());
                        Countries = new BindableCollection<CountryModel>(_tempCountries);
                        Cities = new BindableCollection<CityModel>(_tempCities);
                        await LoadChannels();
                        // The flag is cleared only after LoadChannels completes. If that call
                        // throws, the catch below is reached with ReloadLocations still set, so
                        // the next load repeats the reset.
                        Common.ReloadLocations = false;
                    }
                    // This is a name-sorted snapshot of the cached countries, null when none are
                    // cached. The continuation below replaces it with the list for the selected
                    // protocol.
                    _tempCountries = AtomModel.Countries?.OrderBy(x => x.Name).ToList();
                    // The protocol is set here only while it is null. It is the user's selected
                    // protocol name when automatic selection is off, and otherwise the literal
                    // "automatic". Later loads reuse the stored value.
                    if (AtomModel.protoselection == null)
                    {
                        logger.Info("CountriesConnect ViewLoaded - Inside protoselection == null - Start Time: " + System.DateTime.Now);
                        if (Common.UserSettings.IsAutomaticProtocol == false)
                        {
                            AtomModel.protoselection = Common.UserSettings.SelectedProtocol.Name;
                        }
                        else
                        {
                            AtomModel.protoselection = "automatic";
                        }
                    }
                    logger.Info("CountriesConnect ViewLoaded - Before GetCitiesByProtocol - Start Time: " + System.DateTime.Now);
                    // Cities are awaited before the countries fetch so that the continuation can
                    // match recent city entries and favourite cities against them.
                    AtomModel.Cities = await _atomService.GetCitiesByProtocol(AtomModel.protoselection);
                    logger.Info("CountriesConnect ViewLoaded - After GetCitiesByProtocol - Start Time: " + System.DateTime.Now);
                    // The continuation runs when the countries-with-ping fetch finishes, and
                    // awaiting the task returned by ContinueWith means the code after this block
                    // sees its results. If the fetch faults, result.Result throws inside the
                    // continuation, so that task faults and the await rethrows into the catch
                    // below. In that case the rest of the load is skipped.
                    await _atomService.GetCountriesWithPingByProtocol(AtomModel.protoselection).ContinueWith(result =>
                    {

                        logger.Info("CountriesConnect ViewLoaded - Inside GetCountriesWithPingByProtocol with result - " + result.Result.ToString() + " - Start Time: " + System.DateTime.Now);
                        AtomModel.Countries = result.Result;
                        // The fresh list, sorted by name, replaces the earlier snapshot. From here
                        // on, its objects receive the favourite flags and end up in both
                        // AtomModel.Countries and the bound Countries.
                        _tempCountries = AtomModel.Countries.OrderBy(x => x.Name).ToList();

                        // The rebuilt recent list receives countries and channels first, in their
                        // original order, and then cities. The final display order comes from the
                        // DateCreated sort further down.
                        var _tempLocationsRecent = new List<LocationModel>();



                        var _tempRecentLocation = new LocationModel();
                        var lstTempCountries = new List<CountryModel>();
                        var lstTempCities = new List<CityModel>();
                        if (_tempCountries != null)
                        {
                            foreach (LocationModel recentLocation in AtomModel.LocationsRecent)
                            {
                                // Entries that are neither city nor channel are treated as
                                // countries and matched to the fresh list by CountrySlug.
                                if (recentLocation.IsCity == false && recentLocation.IsChannel == false)
                                {
                                    _tempRecentLocation = new LocationModel();
                                    var fetchedCountry = _tempCountries.FirstOrDefault(x => x.CountrySlug == recentLocation.CountrySlug);
                                    // Favourites are matched by exact, case-sensitive name, unlike
                                    // the case-insensitive ProtocolSupported checks further down.
                                    var fav = Common.lstFavoriteLocation.Where(x => x.Name == fetchedCountry?.Name).FirstOrDefault();
                                    if (fetchedCountry != null)
                                    {
                                        if (fav != null)
                                        {
                                            fetchedCountry.FavImgSource = Resources.FavoriteIconSelected;
                                            fetchedCountry.IsFavorite = true;
                                        }
                                        else
                                        {
                                            fetchedCountry.FavImgSource = Resources.FavoriteIconUnSelected;
                                            fetchedCountry.IsFavorite = false;
                                        }
                                        // The recent entry's filter flags are also written onto
                                        // the country object from the fresh list, so that list's
                                        // item carries the filters the location was added with.
                                        fetchedCountry.AddedWithVirtualFilter = recentLocation.AddedWithVirtualFilter;
                                        fetchedCountry.AddedWithTorFilter = recentLocation.AddedWithTorFilter;
                                        fetchedCountry.AddedWithQRFilter = recentLocation.AddedWithQRFilter;
                                        fetchedCountry.AddedWithP2pFilter = recentLocation.AddedWithP2pFilter;
                                        fetchedCountry.AddedWithObfFilter = recentLocation.AddedWithObfFilter;
                                        fetchedCountry.CopyProperties(_tempRecentLocation);
                                        // Date, rank, P2P flag, NAS identifier, ratings and filter
                                        // flags are then set from the old recent entry, so these
                                        // per-use values come from history rather than from the
                                        // fetched country.
                                        _tempRecentLocation.DateCreated = recentLocation.DateCreated;
                                        _tempRecentLocation.IsCity = false;
                                        _tempRecentLocation.Rank = recentLocation.Rank;
                                        _tempRecentLocation.IsP2P = recentLocation.IsP2P;
                                        _tempRecentLocation.NasIdentifier = recentLocation.NasIdentifier;
                                        _tempRecentLocation.GotThumbsDown = recentLocation.GotThumbsDown;
                                        _tempRecentLocation.GotThumbsUp = recentLocation.GotThumbsUp;
                                        _tempRecentLocation.AddedWithObfFilter = recentLocation.AddedWithObfFilter;
                                        _tempRecentLocation.AddedWithP2pFilter = recentLocation.AddedWithP2pFilter;
                                        _tempRecentLocation.AddedWithQRFilter = recentLocation.AddedWithQRFilter;
                                        _tempRecentLocation.AddedWithTorFilter = recentLocation.AddedWithTorFilter;
                                        _tempRecentLocation.AddedWithVirtualFilter = recentLocation.AddedWithVirtualFilter;
                                        lstTempCountries.Add(fetchedCountry);
                                    }
                                    else if (fetchedCountry == null && AtomModel.LocationsRecentCache != null && AtomModel.LocationsRecentCache.Count > 0 && AtomModel.LocationsRecentCache.Any(x => x.CountrySlug.ToLower() == recentLocation.CountrySlug.ToLower()))
                                    {
                                        // A country missing from the fresh list falls back to its
                                        // stored copy in LocationsRecentCache, matched by slug
                                        // ignoring case, so it stays in recents with its earlier
                                        // data.
                                        _tempRecentLocation = AtomModel.LocationsRecentCache.FirstOrDefault(x => x.CountrySlug.ToLower() == recentLocation.CountrySlug.ToLower());
                                    }
                                    else if (fetchedCountry == null && AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0 && AtomModel.LocationsRecent.Any(x => x.CountrySlug.ToLower() == recentLocation.CountrySlug.ToLower()))
                                    {
                                        // Otherwise the first recent entry with exactly the same
                                        // slug is reused. recentLocation itself comes from this
                                        // list, so when its slug is non-null it at least matches
                                        // itself and is kept as it was.
                                        _tempRecentLocation = AtomModel.LocationsRecent.FirstOrDefault(x => x.CountrySlug == recentLocation.CountrySlug);
                                    }
                                    if (_tempLocationsRecent == null)
                                    {
                                        _tempLocationsRecent = new List<LocationModel>();
                                    }
                                    _tempLocationsRecent.Add(_tempRecentLocation);
                                }
                                else if (recentLocation.IsChannel == true)
                                {
                                    // A channel entry is re-added as the first recent entry with
                                    // the same name, which is at least itself, without being
                                    // checked against fresh data at this point.
                                    _tempRecentLocation = AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == recentLocation.Name);
                                    if (_tempLocationsRecent == null)
                                    {
                                        _tempLocationsRecent = new List<LocationModel>();
                                    }
                                    _tempLocationsRecent.Add(_tempRecentLocation);
                                }
                            }
                        }
                        // Recent cities are rebuilt only when the city fetch returned a list. If
                        // it returned null, recent city entries drop out of the rebuilt list and
                        // _tempCities stays the empty list created above.
                        if (AtomModel.Cities != null)
                        {
                            _tempCities = AtomModel.Cities;
                            if (AtomModel.LocationsRecent.Any(x => x.IsCity == true))
                            {
                                foreach (LocationModel recentCity in AtomModel.LocationsRecent)
                                {
                                    if (recentCity.IsCity == true)
                                    {
                                        _tempRecentLocation = new LocationModel();
                                        // Cities are matched by exact name rather than by a slug.
                                        var fetchedCity = _tempCities.FirstOrDefault(x => x.Name == recentCity.Name);
                                        var fav = Common.lstFavoriteLocation.Where(x => x.Name == fetchedCity?.Name).FirstOrDefault();
                                        if (fetchedCity != null)
                                        {
                                            if (fav != null)
                                            {
                                                fetchedCity.FavImgSource = Resources.FavoriteIconSelected;
                                                fetchedCity.IsFavorite = true;
                                            }
                                            else
                                            {
                                                fetchedCity.FavImgSource = Resources.FavoriteIconUnSelected;
                                                fetchedCity.IsFavorite = false;
                                            }
                                            fetchedCity.AddedWithVirtualFilter = recentCity.AddedWithVirtualFilter;
                                            fetchedCity.AddedWithTorFilter = recentCity.AddedWithTorFilter;
                                            fetchedCity.AddedWithQRFilter = recentCity.AddedWithQRFilter;
                                            fetchedCity.AddedWithP2pFilter = recentCity.AddedWithP2pFilter;
                                            fetchedCity.AddedWithObfFilter = recentCity.AddedWithObfFilter;
                                            fetchedCity.CopyProperties(_tempRecentLocation);
                                            // Unlike countries, only date, NAS identifier and
                                            // ratings are set from the old entry here. Rank, P2P
                                            // flag and filter flags are not set from it for
                                            // cities.
                                            _tempRecentLocation.DateCreated = recentCity.DateCreated;
                                            _tempRecentLocation.IsCity = true;
                                            _tempRecentLocation.NasIdentifier = recentCity.NasIdentifier;
                                            _tempRecentLocation.GotThumbsUp = recentCity.GotThumbsUp;
                                            _tempRecentLocation.GotThumbsDown = recentCity.GotThumbsDown;
                                            lstTempCities.Add(fetchedCity);
                                        }
                                        else if (fetchedCity == null && AtomModel.LocationsRecentCache != null && AtomModel.LocationsRecentCache.Count > 0 && AtomModel.LocationsRecentCache.Any(x => x.Name.ToLower() == recentCity.Name.ToLower()))
                                        {
                                            // The cache fallback for cities compares names
                                            // ignoring case, just as the country fallback compares
                                            // slugs.
                                            _tempRecentLocation = AtomModel.LocationsRecentCache.FirstOrDefault(x => x.Name.ToLower() == recentCity.Name.ToLower());
                                        }
                                        else if (fetchedCity == null && AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0 && AtomModel.LocationsRecent.Any(x => x.Name.ToLower() == recentCity.Name.ToLower()))
                                        {
                                            // As with countries, recentCity comes from this list,
                                            // so a non-null name at least matches itself and the
                                            // old entry is kept.
                                            _tempRecentLocation = AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == recentCity.Name);
                                        }
                                        if (_tempLocationsRecent == null)
                                        {
                                            _tempLocationsRecent = new List<LocationModel>();
                                        }
                                        _tempLocationsRecent.Add(_tempRecentLocation);
                                    }
                                }
                            }
                        }

                        // The rebuilt list becomes both the recent list and its cache.
                        // LocationsRecent is cut to three entries below, but the cache keeps this
                        // full list, so the fallbacks on the next load can still find older
                        // entries.
                        AtomModel.LocationsRecent = _tempLocationsRecent;
                        AtomModel.LocationsRecentCache = AtomModel.LocationsRecent;

                        // ProtocolSupported marks each favourite as usable with the current
                        // protocol. Names are compared case-insensitively against the protocol's
                        // channels, countries or cities.
                        if (Common.lstFavoriteLocation != null && Common.lstFavoriteLocation.Count > 0)
                        {
                            for (int i = 0; i <= Common.lstFavoriteLocation.Count - 1; i++)
                            {
                                // Channel favourites are looked up in the channels and skip the
                                // country and city checks.
                                if (Common.lstFavoriteLocation[i].IsChannel)
                                {
                                    // Channels may be null; the null-conditional chain then yields
                                    // null and the channel favourite is marked unsupported.
                                    if (AtomModel.Channels?.Where(x => x.Name.ToLower() == Common.lstFavoriteLocation[i].Name.ToLower())?.ToList()?.FirstOrDefault() == null)
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = true;
                                    }
                                    continue;
                                }
                                if (!Common.lstFavoriteLocation[i].IsCity)
                                {
                                    // AtomModel.Countries is the fresh protocol list assigned
                                    // above, so a favourite country missing for the selected
                                    // protocol is flagged unsupported rather than removed.
                                    if (AtomModel.Countries.Where(x => x.Name.ToLower() == Common.lstFavoriteLocation[i].Name.ToLower())?.ToList()?.FirstOrDefault() == null)
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = true;
                                    }
                                }
                                else
                                {
                                    // AtomModel.Cities holds the list fetched for the same
                                    // protocol just before the countries, so city favourites are
                                    // checked against that protocol too.
                                    if (AtomModel.Cities.Where(x => x.Name.ToLower() == Common.lstFavoriteLocation[i].Name.ToLower())?.ToList()?.FirstOrDefault() == null)
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        Common.lstFavoriteLocation[i].ProtocolSupported = true;
                                    }
                                }
                            }
                        }
                        // Every country in the fresh list has its favourite icon and flag reset
                        // from the favourites by exact name. A country no longer among the
                        // favourites therefore loses its selected icon.
                        for (int i = 0; i <= _tempCountries.Count - 1; i++)
                        {
                            var favorite = Common.lstFavoriteLocation.Where(x => x.Name == _tempCountries[i].Name).FirstOrDefault();
                            if (favorite != null)
                            {
                                _tempCountries[i].FavImgSource = Resources.FavoriteIconSelected;
                                _tempCountries[i].IsFavorite = true;
                            }
                            else
                            {
                                _tempCountries[i].FavImgSource = Resources.FavoriteIconUnSelected;
                                _tempCountries[i].IsFavorite = false;
                            }
                        }
                        if (AtomModel.LocationsRecent != null && AtomModel.LocationsRecent.Count > 0)
                        {
                            // Recent entries are flagged the same way as favourites, but channel
                            // recents are matched by Id, whereas channel favourites are matched by
                            // name.
                            for (var i = 0; i <= AtomModel.LocationsRecent.Count - 1; i++)
                            {

                                if (AtomModel.LocationsRecent[i].IsChannel)
                                {
                                    var match = AtomModel.Channels.Where(x => x.Id == AtomModel.LocationsRecent[i].Id)?.ToList()
                                        ?.FirstOrDefault();
                                    if (match == null)
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = true;
                                    }
                                    continue;
                                }
                                if (!AtomModel.LocationsRecent[i].IsCity)
                                {
                                    // The recent entry's Name is read null-conditionally, so a
                                    // country entry without a name compares against null and is
                                    // marked unsupported.
                                    var match = AtomModel.Countries
                                        .Where(x => x.Name.ToLower() == AtomModel.LocationsRecent[i]?.Name?.ToLower())?.ToList()
                                        ?.FirstOrDefault();
                                    if (match == null)
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = true;
                                    }
                                }
                                else
                                {
                                    var match = AtomModel.Cities.Where(x => x.Name.ToLower() == AtomModel.LocationsRecent[i].Name.ToLower())?.ToList()
                                        ?.FirstOrDefault();
                                    if (match == null)
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = false;
                                    }
                                    else
                                    {
                                        AtomModel.LocationsRecent[i].ProtocolSupported = true;
                                    }
                                }
                            }
                        }
                        // Only the three newest entries by DateCreated are kept for display. For
                        // example, five recents created on days 1 to 5 leave days 5, 4 and 3, in
                        // that order, while the cache assigned above still holds all five.
                        AtomModel.LocationsRecent = AtomModel.LocationsRecent?.OrderByDescending(x => x.DateCreated)
                                                                                                                .Take(3)
                                                                                                                .ToList();

                        LocationsRecent = new BindableCollection<LocationModel>(AtomModel.LocationsRecent);

                        if (Common.lstFavoriteLocation != null)
                        {
                            FavoriteLocationRecent = new BindableCollection<LocationModel>(Common.lstFavoriteLocation);
                            // Select is run only for its side effect; ToList forces each
                            // favourite's ShowPing to follow IsShowPingValues, and the resulting
                            // list is discarded. The items are the same objects held in
                            // Common.lstFavoriteLocation, so the flag applies there as well.
                            FavoriteLocationRecent.Select(c =>
                            {
                                c.ShowPing = IsShowPingValues;
                                return c;
                            }).ToList();
                        }

                        // The cached country list stays sorted by name, while the bound Countries
                        // is ordered by Rank. RestoredLastSortingOrder then runs with both in
                        // place.
                        AtomModel.Countries = _tempCountries;
                        AtomModel.Cities = _tempCities;

                        Countries = new BindableCollection<CountryModel>(_tempCountries.OrderBy(y => y.Rank));
                        Cities = new BindableCollection<CityModel>(_tempCities);
                        // The flag is set only after every collection is bound, so a load that
                        // fails earlier leaves it false and the next ViewLoaded refetches.
                        Common.HasCountriesLoaded = true;
                        RestoredLastSortingOrder();
                    });
                }

                // These run whether or not the refetch branch ran, so dedicated IP and
                // fastest-location state are rebuilt on every load.
                BindDedicatedIp();
                ProcessFastestLocation();

                ShowLoader = new ProgressRing().IsActive = false;
                IsLocationSearchBarEnabled = !ShowLoader;
                SelectLocationWithPingValues();
                BackToCountry();
                RebindLocation();
                // The timestamp is the resource prefix, a space, then the full month name,
                // two-digit day, four-digit year and 12-hour time with AM/PM.
                LastPingTime = Resources.LastPingPrefix + " " + DateTime.Now.ToString("MMMM dd, yyyy hh:mm tt");
                // A missing filter list is created empty so the count check cannot fail. With no
                // filters AllServers is called; otherwise the stored filters are applied again
                // through ResetFilters(false).
                if (AtomModel.locationFilters == null)
                    AtomModel.locationFilters = new List<LocationFilter>();
                if (AtomModel.locationFilters.Count <= 0)
                    AllServers();
                else ResetFilters(false);
            }
            catch (Exception ex)
            {
                // The exception is only reported and not rethrown, so callers awaiting ViewLoaded
                // see a completed task even after a failed load.
                _sentryService.LoggingException(ex);
            }
            // This also runs after a reported exception, so neither the progress state nor the
            // disabled search bar stays on after a failed load.
            ShowLoader = new ProgressRing().IsActive = false;
            IsLocationSearchBarEnabled = !ShowLoader;
        }
    }
}
