/*
 * Narrows the country and city lists by the server-type filters the user has picked, starts a
 * connection to a chosen city, and reacts to a few event-aggregator messages for this screen. The
 * selected filters live in AtomModel.locationFilters, which the rest of the app shares. The two
 * search-filter methods turn those filters into a Dynamic LINQ predicate string and run it over
 * the list they are given. ResetFilters rebuilds Countries in rank order and then reruns the
 * search. ConnectCity checks account state, records the connection state on AtomModel and on the
 * view model, and then hands off to _atomService.ConnectCity.
 */
using Caliburn.Micro;
using PelvaTec.App.Constant;
using PelvaTec.App.Extension;
using PelvaTec.App.ExtensionMethods;
using PelvaTec.App.Helper;
using PelvaTec.App.Interfaces;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.Entity;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Models.DTO;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Service.Implementations;
using Sentry;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static PelvaTec.App.Common;
using Resources = PelvaTec.App.Properties.Resources;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        #region Behaviour

        #region Commands

        /// <summary>
        /// Reset filters
        /// </summary>
        private void ResetFilters(bool IsFilterEvent = false)
        {
            var isFiltered = false;
            StringBuilder filter = new StringBuilder();
            // A null or empty filter list takes the else branch, which shows every country.
            // Otherwise the loop walks each distinct selected filter once.
            if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
            {
                foreach (var locationFilter in AtomModel.locationFilters.Distinct().ToList())
                {
                    if (AtomModel.locationFilters.First() != locationFilter)
                    {
                        filter.Append(" And ");
                    }
                    switch (locationFilter)
                    {
                        // AllLocations replaces Countries with the full AtomModel.Countries list
                        // sorted by ascending Rank, whatever other filters are in the list.
                        case LocationFilter.AllLocations:
                            Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));
                            isFiltered = true;
                            break;
                        case LocationFilter.ObfuscatedServers:
                            filter.Append("IsObfuscatedServer=true");
                            break;
                        case LocationFilter.P2PServers:
                            filter.Append("IsP2P=true");
                            break;
                        case LocationFilter.QuantumServers:
                            filter.Append("IsQrServer=true");
                            break;
                        case LocationFilter.TorServers:
                            filter.Append("IsTorServer=true");
                            break;
                        case LocationFilter.VirutalServers:
                            filter.Append("IsVirtual=true");
                            break;
                        case LocationFilter.Favourites:
                            filter.Append("IsFavorite=true");
                            filter.Append("IsFavorite=true");
                            break;
                    }
                }
            }
            else
            {
                // With no filters, Countries becomes the full list in ascending Rank order, so
                // ranks 3, 1, 2 come out as 1, 2, 3.
                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(y => y.Rank));             
            }
            // SearchCountry runs after Countries has been rebuilt, so it works on the new list and
            // not the previous one.
            SearchCountry();
            if (IsFilterEvent)
            {
                // Analytics receive the description of each selected filter, joined by commas. The
                // value is "all" when the list is null or empty, or when the joined text is blank.
                string result = string.Join(",", AtomModel.locationFilters?.Select(x => x.GetEnumDescription()) ?? Enumerable.Empty<string>());
                if (string.IsNullOrWhiteSpace(result))
                    result = "all";
                _mixpanelService.SendAppFilterList(result);
            }
            // FavoritesCount is refreshed on every call, whether or not this was a filter event,
            // as the count of FavoriteLocationRecent in string form.
            FavoritesCount = FavoriteLocationRecent.Count.ToString();
        }

        private void HandleFavIcon(List<LocationModel> lstmodel, List<CountryModel> lstcnmodel, bool IsForPendingItemRemoval = false)
        {
            // Grouping by Name keeps locations that share a name together, so the break below
            // stops only that name's group and not the others.
            foreach (var item in lstmodel.GroupBy(x => x.Name))
            {
                foreach (var subitem in item.AsEnumerable())
                {
                    // Every location in a group shares the same Name, so each pass finds the same
                    // country. Locations with no country of that name in lstcnmodel are skipped.
                    var cncountry = lstcnmodel.Where(x => x.Name == subitem.Name)?.FirstOrDefault();
                    if (cncountry != null)
                    {
                        CheckFilterForFavIcon(cncountry, subitem, IsForPendingItemRemoval);
                        // Once CheckFilterForFavIcon leaves the country marked favorite, the
                        // remaining locations of that name are not checked, so this method cannot
                        // undo the mark for that group.
                        if (cncountry.IsFavorite)
                        {
                            break;
                        }
                    }
                }
            }
        }

        private void checkForAllServerfilter()
        {
            // A list holding only AllLocations is replaced by an empty list, so the search filters
            // see no selection and return their input unchanged. locationFilters must be non-null
            // here, because Count is read without a check.
            if (AtomModel.locationFilters.Count == 1 && AtomModel.locationFilters.Contains(LocationFilter.AllLocations))
            {
                AtomModel.locationFilters = new List<LocationFilter>(); ;
            }
        }

        #endregion

        /// <summary>
        /// Applies the filter on search
        /// </summary>
        /// <param name="countries">The countries</param>
        /// <returns>Returns filtered countries</returns>
        private BindableCollection<CountryModel> applyFilterOnCountrySearch(BindableCollection<CountryModel> countries)
        {
            // The predicate is Dynamic LINQ text. Each distinct selected filter adds one
            // "Property=true" clause, and the clauses are joined with " And ", so only countries
            // matching every selected filter remain.
            StringBuilder filter = new StringBuilder();
            if (countries != null && countries.Count > 0)
            {
                if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
                {
                    foreach (var locationFilter in AtomModel.locationFilters.Distinct().ToList())
                    {
                        // " And " is skipped only for the value equal to the list's first entry.
                        // Since Distinct drops repeats, [TorServers, Favourites, TorServers] gives
                        // "IsTorServer=true And IsFavorite=true".
                        if (AtomModel.locationFilters.First() != locationFilter)
                        {
                            filter.Append(" And ");
                        }
                        // AllLocations has no case here and adds no clause.
                        switch (locationFilter)
                        {
                            case LocationFilter.ObfuscatedServers:
                                filter.Append("IsObfuscatedServer=true");
                                break;
                            case LocationFilter.P2PServers:
                                filter.Append("IsP2P=true");
                                break;
                            case LocationFilter.QuantumServers:
                                filter.Append("IsQrServer=true");
                                break;
                            case LocationFilter.TorServers:
                                filter.Append("IsTorServer=true");
                                break;
                            case LocationFilter.VirutalServers:
                                filter.Append("IsVirtual=true");
                                break;
                            case LocationFilter.Favourites:
                                filter.Append("IsFavorite=true");
                                break;

                        }
                    }
                    // System.Linq.Dynamic.Core parses the string and matches names to CountryModel
                    // properties at run time, so a renamed property shows up as a parse error when
                    // this runs, not at compile time. The result is a new collection, and the one
                    // passed in is left unchanged.
                    countries = new BindableCollection<CountryModel>(countries.AsQueryable().Where(filter.ToString()).ToList());
                }
            }
            // A null or empty input, or an empty filter selection, is returned as it came in.
            return countries;
        }

        /// <summary>
        /// Applies the filter on search count
        /// </summary>
        /// <param name="cities">the cities</param>
        /// <returns>Returns filtered cities</returns>
        private BindableCollection<CityModel> applyFilterOnCitySearch(BindableCollection<CityModel> cities)
        {
            // The predicate rules are the same as in the country search, so every property named
            // in these clauses must also exist on CityModel.
            StringBuilder filter = new StringBuilder();
            if (cities != null && cities.Count > 0)
            {
                if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0)
                {
                    foreach (var locationFilter in AtomModel.locationFilters.Distinct().ToList())
                    {
                        if (AtomModel.locationFilters.First() != locationFilter)
                        {
                            filter.Append(" And ");
                        }
                        switch (locationFilter)
                        {
                            case LocationFilter.ObfuscatedServers:
                                filter.Append("IsObfuscatedServer=true");
                                break;
                            case LocationFilter.P2PServers:
                                filter.Append("IsP2P=true");
                                break;
                            case LocationFilter.QuantumServers:
                                filter.Append("IsQrServer=true");
                                break;
                            case LocationFilter.TorServers:
                                filter.Append("IsTorServer=true");
                                break;
                            case LocationFilter.VirutalServers:
                                filter.Append("IsVirtual=true");
                                break;
                            case LocationFilter.Favourites:
                                filter.Append("IsFavorite=true");
                                break;

                        }
                    }
                    // Only cities matching every selected clause are kept, in a new collection.
                    cities = new BindableCollection<CityModel>(cities.AsQueryable().Where(filter.ToString()).ToList());
                }
            }
            return cities;
        }
        #endregion

        #region Connection

        /// <summary>
        /// Loads the channels
        /// </summary>
        /// <returns>Returns load channels</returns>
        private async Task LoadChannels()
        {
            try
            {
                // protoselection is filled only when it is unset. It takes the selected protocol's
                // name when automatic protocol is off, and "automatic" otherwise; an existing
                // value is left alone.
                if (AtomModel.protoselection == null)
                {
                    if (UserSettings.IsAutomaticProtocol == false)
                    {
                        AtomModel.protoselection = UserSettings.SelectedProtocol.Name;
                    }
                    else
                    {
                        AtomModel.protoselection = "automatic";
                    }
                }
                // Channels are fetched after protoselection is settled. Colour codes are applied
                // only when the fetch succeeds.
                AtomModel.Channels = await _atomService.GetChannelsByProtocol();
                ApplyColorCodeToChannels();
            }
            catch (Exception ex)
            {
                // Any failure is reported to Sentry and swallowed, so Channels keeps its previous
                // value and the caller is not told.
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this method or observe its exceptions. The catch
        /// at the end is what clears the connection flags when anything throws.
        /// </summary>
        public async void ConnectCity(CityModel city, ConnectionInitiatedBy connectionInitiatedBy = ConnectionInitiatedBy.None, bool IsFromAutoCaonnectOnLaunch = false, bool IsProtcolChange = false, bool ShouldIgnoreQRFilter = false)
        {
            try
            {
                // A freemium user whose selected VPN username status equals the country_igeolock
                // code gets the buy-premium prompt for a locked city, before any other check runs.
                if ((loginReply?.body?.IsFreemium ?? false) && Common.SelectedVpnUsername?.status == PelvaTec.Entity.Enums.UserStatusCode.country_igeolock.ToString() && city.IsLocked)
                {
                    ShowBuyPremium();
                    return;
                }
                // The method returns here only when ValidatePremium fails and the city is locked.
                // An unlocked city continues even if validation returns false.
                if (!ValidatePremium(city.IsLocked) && city.IsLocked)
                    return;
                // Connecting goes ahead only for a user with a subscription who is not expired,
                // disabled or inactive. Otherwise the else branch shows one message, checked in
                // this order: no subscription, expired, disabled, inactive.
                if (HasSubscription && !IsExpiredUser && !IsDisabledUser && !IsInActiveUser)
                {
                    // While a connection is up with split tunneling on, a new connection is
                    // refused with a message and nothing else changes.
                    if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
                    {
                        MessageBoxExtended.Show(Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling, Resources.Connection, MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true, false, false, false, false, false, false);
                        return;
                    }

                    // ApplyFilter(city) is skipped when the caller sets ShouldIgnoreQRFilter.
                    if (!ShouldIgnoreQRFilter)
                    {
                        ApplyFilter(city);
                    }

                    ConnectedTo connectedTo = AtomModel.ConnectedTo;
                    // The out argument overwrites the initial connectedTo. The screen and
                    // connectedTo are written to AtomModel only later, once an attempt actually
                    // starts.
                    var selectedInterfaceScreen = GetSelectedInterfaceScreenForCity(city, AtomModel.ConnectedTo,out connectedTo);
                    // An attempt proceeds when disconnected, or when ShouldStartCOC returns true
                    // for the current connection. Otherwise the method ends without action.
                    if (AtomModel.IsDisconnected || ShouldStartCOC(city.Name, ConnectingFrom.CountriesConnect, selectedInterfaceScreen, connectedTo, _mixpanelService, _sentryService, IsProtcolChange))
                    {
                        if (city != null)
                        {
                            // The dashboard message is published before the connecting check, so
                            // it goes out even when an attempt is already running.
                            await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                            if (AtomModel.IsConnecting == false)
                            {
                                // The connecting flag is set before any await, so the app state
                                // reads as connecting for the whole attempt and a second request
                                // meanwhile gets the message.
                                AtomModel.IsConnecting = true;
                                // With network analysis enabled, the speed-test ring is hidden
                                // before connecting.
                                if (AtomModel.IsEnableNetworkAnalysis)
                                {
                                    ShowSpeedTestProgressRingBeforeConnection = false;
                                }

                                ClearStatus();

                                await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                                if (AtomModel.IsConnected)
                                {
                                    IsConnected = false;
                                }

                                CurrentStatus = Resources.ConnectionStatusConnecting;
                                IsConnecting = true;
                                Heading = string.Empty;
                                AtomModel.IsCancelled = false;
                                AtomModel.LastConnectionType = ConnectingFrom.CountriesConnect;
                                AtomModel.connectingFrom = ConnectingFrom.CountriesConnect;
                                AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.LocationsScreen;
                                UserSettings.ConnectingFrom = ConnectingFrom.CountriesConnect.ToString();
                                if (IsFromAutoCaonnectOnLaunch)
                                { 
                                    // For an auto-connect on launch, SystemStart replaces the
                                    // LocationsScreen initiator set just above.
                                    AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.SystemStart;
                                }

                                // AtomModel takes the screen and target from
                                // GetSelectedInterfaceScreenForCity, while the view model's own
                                // ConnectedTo is set to LocationsScreen.
                                AtomModel.selectedInterfaceScreen = selectedInterfaceScreen;
                                AtomModel.ConnectedTo = connectedTo;
                                ConnectedTo = ConnectedTo.LocationsScreen;
                                ClearStatus();
                                Heading = Resources.HeadingSelectedLocation;
                                // The flag shows the city and its country slug with a Connected
                                // status before the service call is made.
                                SetCountryCityFlag(new StatusModel { Country = city.CountrySlug, City = city.Name, CurrentStatus = Entity.Enums.CurrentStatus.Connected });
                                var protocol = string.Empty;
                                // The protocol string sent is "Automatic" when automatic protocol
                                // is on, and the selected protocol's name otherwise.
                                if (UserSettings.IsAutomaticProtocol)
                                {
                                    protocol = "Automatic";
                                }
                                else
                                {
                                    protocol = UserSettings.SelectedProtocol.Name;
                                }
                                // A fresh LocationFilters records only the Obf, QR and P2P flags
                                // the city was added with. The Tor and Virtual flags go only to
                                // the service call.
                                AtomModel.LastConnectionLocationFilters = new LocationFilters();
                                AtomModel.LastConnectionLocationFilters.IsObfFilter = city.AddedWithObfFilter;
                                AtomModel.LastConnectionLocationFilters.IsQRFilter = city.AddedWithQRFilter;
                                AtomModel.LastConnectionLocationFilters.IsP2PFilter = city.AddedWithP2pFilter;
                                // Arguments go in this order: city name, protocol, the fallback
                                // setting, NasIdentifier, the thumbs-up and thumbs-down flags, a
                                // fixed false, and then the five AddedWith filter flags.
                                await _atomService.ConnectCity(
                                    city.Name, protocol, UserSettings.IsConnectToFallback,
                                    city.NasIdentifier,
                                    city.GotThumbsUp,
                                    city.GotThumbsDown,false,city.AddedWithObfFilter, city.AddedWithTorFilter, city.AddedWithQRFilter, city.AddedWithP2pFilter, city.AddedWithVirtualFilter); 
                            }
                            else
                            {
                                // Reached when AtomModel.IsConnecting is already true. No state is
                                // changed.
                                MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true, false, false, false, false, false, false);
                            }
                        }
                        else
                        {
                            // Reached only when city is null after the earlier checks.
                            CurrentStatus = Resources.SelectCountry;
                        }
                    }
                }
                else
                {
                    if (!HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (IsExpiredUser)
                    {
                        ShowAccountDialog(AccountExpiredMessage);
                    }
                    else if (IsDisabledUser)
                    {
                        // The support page opens and the live-chat event fires only when the
                        // dialog returns OK.
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow, true, false, false, false, false, false, false) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vendor.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                        }
                    }
                    else if (IsInActiveUser)
                    {
                        // For an inactive account, the support page opens and the live-chat event
                        // fires once the dialog returns OK.
                        if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, MessageBoxButton.OK, Resources.PelvaTecAlert, false, Resources.OK, "", true, false, false, false, false, false, false) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vendor.example/support/", true);
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception resets both the ConnectionStatus and AtomModel flags to not
                // connected and not connecting, and sets ConnectedTo to None, so the screen does
                // not stay in a connecting state.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = ConnectedTo.None;
                ConnectionStatus.ConnectedTo = ConnectedTo.None;       
            }
        }

        /// <summary>
        /// Handles an OnClearPreference message
        /// </summary>
        /// <param name="message">The OnClearPreference message.</param>
        public void Handle(OnClearPreference message)
        {
            try
            {
                if (message.ClearCountryViewModelProps)
                {
                    IsObfuscatedServers = false;
                    IsTorServers = false;
                    IsP2PServers = false;
                    IsVirtualServers = false;
                    IsQuantumServers = false;
                    IsAllServers = true;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region Handle Methods

        /// <summary>
        /// Handles an ShowP2PLocations message
        /// </summary>
        public void Handle(ShowP2PLocations message)
        {
            // AllServers runs before P2PServers, so the P2P selection is made after the reset.
            // Navigation to this view model follows, and the publish task is not awaited.
            AllServers();
            P2PServers();
            _events.PublishOnUIThreadAsync(new NavigateToRequest { ViewModelType = this.GetType() });
        }

        #endregion

        #region Navigation

        /// <summary>
        /// On click of back button
        /// </summary>
        public override void Home()
        {
            // With the city list shown and Filter empty, back returns to the country list.
            // Otherwise, including when Filter has text, an OnBack message is published. Filter
            // must not be null here.
            if (ShowCities && Filter.Length < 1)
            {
                BackToCountry();
            }
            else
            {
                _events.PublishOnUIThreadAsync(new OnBack());
            }
        }
        #endregion
    }
}
