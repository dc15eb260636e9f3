/*
 * Handles the connection-control, sorting and filter actions of the countries list. Disconnect and
 * Cancel drive _atomService and reset the connection flags on both this view model and the shared
 * AtomModel. The two GetSelectedInterfaceScreen methods pick the screen and connection type to
 * report for a city or country. It also sorts the bound Countries collection by name, rank or
 * latency and saves the chosen option in Common.UserSettings. Filter toggles edit
 * AtomModel.locationFilters, sync the matching boolean properties through SetUIProperties (each
 * setter saves to settings), then call ResetFilters(true).
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.Resource;
using PelvaTec.Entity;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows;
using Extensions = PelvaTec.Service.Helper.Extensions;
using System.Windows.Threading;
using AtomService;
using PelvaTec.App.Helpers;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        /// <summary>
        /// Clears the view model's flags and status before asking _atomService to disconnect; a
        /// thrown exception is only logged through _sentryService, so the reset below still runs
        /// and the UI ends up disconnected either way.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                IsConnecting = false;
                IsConnected = false;

                CurrentStatus = Resources.ConnectionStatusDisconnecting;
                ClearStatus();
                _atomService.Disconnect(true);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }

            // Kept outside the try so AtomModel is reset even when the service call fails.
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            AtomModel.ConnectedTo = ConnectedTo.None;
            ConnectedTo = ConnectedTo.None;
            // The chained assignment leaves ShowLoader false, which makes the search bar visible again.
            ShowLoader = new ProgressRing().IsActive = false;
            IsLocationSearchBarEnabled = !ShowLoader;
        }
        /// <summary>
        /// Being async void, this cannot be awaited by callers, and an exception thrown after the
        /// await is handled only by the catch here. The block runs only while AtomModel.IsCancelled
        /// is false. That flag is set before the service call, so a second call during the
        /// one-second pause skips the block.
        /// </summary>
        public async void Cancel()
        {
            try
            {
                if (!AtomModel.IsCancelled)
                {
                    IsConnecting = false;
                    IsConnected = false;

                    CurrentStatus = Resources.ConnectionStatusCancelling;
                    ClearStatus();
                    // Saved before ConnectedTo is cleared, because the cancel event below reports
                    // LastConnectedTo as selected_interface.
                    AtomModel.LastConnectedTo = AtomModel.ConnectedTo;
                    AtomModel.ConnectedTo = ConnectedTo.None;
                    ConnectedTo = ConnectedTo.None;
                    AtomModel.IsCancelled = true;

                    _atomService.Cancel();

                    // Pauses after the cancel request, then checks whether the model still reports
                    // a connection; only in that case does it disconnect and send the
                    // app_cancelled event with the requested options.
                    await Task.Delay(1000);

                    if (AtomModel.IsConnected)
                    {
                        _atomService.Disconnect(true);
                        Dictionary<string, object> MixPanelPropertiesDictionary = new Dictionary<string, object>();
                        MixPanelPropertiesDictionary.Add("selected_interface", Extensions.GetEnumDescription(AtomModel.LastConnectedTo));
                        MixPanelPropertiesDictionary.Add("iks_enabled", AtomModel.IsIksEnable);
                        MixPanelPropertiesDictionary.Add("is_obfuscated_server_requested", AtomModel.isObfSupported);
                        MixPanelPropertiesDictionary.Add("is_quantum_resistant_server_requested", AtomModel.isQrSupported);
                        _mixpanelService.FireEvent(MixpanelEvents.app_cancelled, AtomModel.HostingID, MixPanelPropertiesDictionary);
                    }
                }
            }
            catch (Exception)
            {
                // Unlike Disconnect, a failure here is not logged; only the status text is
                // cleared.
                ClearStatus();
            }
            // Runs on every path, including when the cancel was already in progress.
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            ShowLoader = new ProgressRing().IsActive = false;
            IsLocationSearchBarEnabled = !ShowLoader;
        }
        /// <summary>
        /// Only the first pending name is handled: it must match a recent location's Name exactly
        /// to be passed to MarkRemoveFavorites. The pending list is then replaced by an empty list
        /// whether or not a match was found, so any other names in it are discarded.
        /// </summary>
        public void MarkRemoveFavoritesFromPendingList()
        {
            if (AtomModel.PendingToMarkFavorite != null && AtomModel.PendingToMarkFavorite.Any())
            {
                var locname = AtomModel.PendingToMarkFavorite?.FirstOrDefault();

                if (!string.IsNullOrEmpty(locname) && AtomModel.LocationsRecent.Any(x => x.Name == locname))
                {
                    var location = AtomModel.LocationsRecent.FirstOrDefault(x => x.Name == locname);
                    MarkRemoveFavorites(location);
                }
            }
            AtomModel.PendingToMarkFavorite = new List<string>();
        }


        /// <summary>
        /// The screen defaults to Locations, becomes AddTag for the tray icon and Recent for the
        /// dashboard recent box, which is checked last and so wins. The connection type returned
        /// through connectedToType is AtomModel.ConnectedTo, or _LocationConnectTo when that is
        /// _None.
        /// </summary>
        internal SelectedInterfaceScreen GetSelectedInterfaceScreenForCity(CityModel city, ConnectedTo connectedTo, out ConnectedTo connectedToType)
        {
            SelectedInterfaceScreen selected = SelectedInterfaceScreen.Locations;

            //dashboard
            if (!city.FromTrayIcon)
            {
                // Keeps AtomModel.ConnectedTo if it is already _CountryConnectTo5 or _QRConnectTo;
                // otherwise picks _CountryConnectTo3 when IsFilter is set, else
                // _LocationConnectTo. For example, _None with IsFilter true becomes
                // _CountryConnectTo3. This writes to the shared AtomModel, so it also decides the
                // connectedToType returned below.
                AtomModel.ConnectedTo = AtomModel.ConnectedTo == ConnectedTo._CountryConnectTo5 || AtomModel.ConnectedTo == ConnectedTo._QRConnectTo ? AtomModel.ConnectedTo : IsFilter ? ConnectedTo._CountryConnectTo3 : ConnectedTo._LocationConnectTo;

                selected = SelectedInterfaceScreen.Locations;
            }
            else
            {
                connectedTo = ConnectedTo._CountryConnectTo5; //for tray icon popup
                selected = SelectedInterfaceScreen.AddTag;
            }
            if (city.IsFromDashboardRecentBox)
            {
                selected = SelectedInterfaceScreen.Recent;
            }

            //if connect by recent, or connect by search
            if (AtomModel.ConnectedTo != ConnectedTo._None) //based on treeview selected node
            {
                connectedTo = AtomModel.ConnectedTo;
            }
            else // connect by search
            {
                connectedTo = ConnectedTo._LocationConnectTo;
            }

            connectedToType = connectedTo;
            return selected;
        }
        /// <summary>
        /// Same decision as for a city, except that a recommended country leaves
        /// AtomModel.ConnectedTo unchanged and always starts from the Locations screen before the
        /// recent-box check.
        /// </summary>
        internal SelectedInterfaceScreen GetSelectedInterfaceScreenForCountry(CountryModel country, ConnectedTo connectedTo, out ConnectedTo connectedToType)
        {
            SelectedInterfaceScreen selected = SelectedInterfaceScreen.Countries;
            if (!country.IsRecommendedCountry)
            {
                //dashboard
                if (!country.FromTrayIcon)
                {
                    AtomModel.ConnectedTo = AtomModel.ConnectedTo == ConnectedTo._CountryConnectTo5 || AtomModel.ConnectedTo == ConnectedTo._QRConnectTo ? AtomModel.ConnectedTo : IsFilter ? ConnectedTo._CountryConnectTo3 : ConnectedTo._LocationConnectTo;

                    selected = SelectedInterfaceScreen.Locations;
                }
                else
                {
                    selected = SelectedInterfaceScreen.AddTag;
                    connectedTo = ConnectedTo._CountryConnectTo5; //for tray icon popup
                }
            }
            else
            {
                connectedTo = ConnectedTo._RecommendationConnectTo;
                selected = SelectedInterfaceScreen.Locations;
            }
            if (country.IsFromDashboardRecentBox)
            {
                selected = SelectedInterfaceScreen.Recent;
            }
            //if connect by recent, or connect by search
            if (AtomModel.ConnectedTo != ConnectedTo._None) //based on treeview selected node
            {
                connectedTo = AtomModel.ConnectedTo;
            }
            else // connect by search
            {
                connectedTo = ConnectedTo._LocationConnectTo;
            }

            connectedToType = connectedTo;
            return selected;
        }
        /// <summary>
        /// Setting Common.ReloadLocations first makes ViewLoaded reload the locations; the
        /// ping-based selection runs only after that load finishes.
        /// </summary>
        public async void RefreshPing()
        {
            Common.ReloadLocations = true;
            await ViewLoaded();
            SelectLocationWithPingValues();
        }
        /// <summary>
        /// Uses the newly selected item's text when it is non-blank and sends the sort analytics
        /// event. Otherwise it falls back to SelectedSortingOption without an event. Sorting
        /// happens only if the resulting value is non-blank.
        /// </summary>
        public void SortOptionSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            string sortingValue;

            if (args?.AddedItems?.Count > 0 && args?.AddedItems[0]?.ToString().IsStringNotNullorEmptyorWhitespace() == true)
            {
                sortingValue = args?.AddedItems[0].ToString();
                SendSortingCountryMixpanelEvent(sortingValue);
            }
            else
                sortingValue = SelectedSortingOption;

            if (sortingValue.IsStringNotNullorEmptyorWhitespace())
            {
                SortLocation(sortingValue);
            }
        }

        /// <summary>
        /// Matches the value against the localized sort names. An unmatched value leaves the order
        /// unchanged but is still passed through SortForFreemium and saved as the last option.
        /// Countries is replaced with a new collection instead of being reordered in place.
        /// </summary>
        private void SortLocation(string sortingValue)
        {
            try
            {
                if (Countries is null) return;

                var countrySelected = Countries;

                if (sortingValue.Equals(Resources.SortByAlphabet))
                {
                    Countries = new BindableCollection<CountryModel>(countrySelected.OrderBy(y => y.Name));
                }
                else if (sortingValue.Equals(Resources.SortByPopularity))
                {
                    Countries = new BindableCollection<CountryModel>(countrySelected.OrderBy(y => y.Rank));
                }
                else if (sortingValue.Equals(Resources.SortByPing))
                {
                    try
                    {
                        // Countries with no positive latency go after the measured ones. For
                        // example, latencies 40, 0, 12 become 12, 40, 0, so unmeasured entries do
                        // not rise to the top.
                        BindableCollection<CountryModel> emptyPings = new BindableCollection<CountryModel>(countrySelected.Where(x => x.Latency <= 0));
                        Countries = new BindableCollection<CountryModel>(countrySelected.Where(x => x.Latency > 0).OrderBy(x => x.Latency));

                        foreach (var countryEntry in emptyPings)
                            Countries.Add(countryEntry);
                    }
                    catch
                    {
                        // The fallback sorts every entry by raw latency, which puts zero or
                        // negative values first.
                        Countries = new BindableCollection<CountryModel>(countrySelected.OrderBy(x => x.Latency));
                    }
                }
                // Runs after the chosen sort; the LINQ ordering it uses is stable, so the order
                // just applied is kept within the unlocked and locked groups.
                SortForFreemium();
                SelectedSortingOption = sortingValue;
                Common.UserSettings.LastSortedOption = sortingValue;
                Common.SaveSettings(true);
            }
            catch (Exception ex)
            {
                _sentryService.LoggingException(ex);
            }
        }

        /// <summary>
        /// Resets to popularity (ascending Rank) and saves that choice. It does not send an
        /// analytics event or apply SortForFreemium, and any exception is swallowed silently.
        /// </summary>
        private void SortByDefaultLocation()
        {
            try
            {
                if (Countries is null) return;
                string sortingValue = Resources.SortByPopularity;

                Countries = new BindableCollection<CountryModel>(Countries.OrderBy(y => y.Rank));

                SelectedSortingOption = sortingValue;
                Common.UserSettings.LastSortedOption = sortingValue;
                Common.SaveSettings(true);
            }
            catch { }
        }

        /// <summary>
        /// Starts from the common property set built by MixpanelProperties, then adds the list type
        /// and the chosen sort name.
        /// </summary>
        private void SendSortingCountryMixpanelEvent(string sortingValue)
        {
            Dictionary<string, object> MixPanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            MixPanelPropertiesDictionary.Add("location_type", "Country");
            MixPanelPropertiesDictionary.Add("sort_by", sortingValue);
            _mixpanelService.FireEvent(MixpanelEvents.app_sort_list, AtomModel.HostingID, MixPanelPropertiesDictionary);
        }
        /// <summary>
        /// Re-applies the saved sort option only when it is non-blank; failures are swallowed so a
        /// bad saved value cannot stop the view from loading.
        /// </summary>
        private void RestoredLastSortingOrder()
        {
            try
            {
                if (Common.UserSettings.LastSortedOption.IsStringNotNullorEmptyorWhitespace())
                {
                    SortLocation(Common.UserSettings.LastSortedOption);
                    SelectedSortingOption = Common.UserSettings.LastSortedOption;
                }
            }
            catch { }
        }
        /// <summary>
        /// The dialog variant depends on Common.IsElteNia. The expiry event is sent after the
        /// dialog returns, so it is recorded whatever the user chose. Billing cycle and payment
        /// gateway are added only when the selected account has non-empty values. A Secondary
        /// response publishes a switch-account request on the UI thread.
        /// </summary>
        private void ShowAccountDialog(string message)
        {
            MessageBoxResponse dlgRsp = MessageBoxResponse.Primary;
            if (Common.IsElteNia)
                dlgRsp = ShowGigaNewsAccountExpiredMessage(message);
            else
                dlgRsp = ShowAccountExpiredMessage(message);
            Dictionary<string, object> MixPanelPropertiesDictionary = new MixpanelProperties().MixPanelPropertiesDictionary;
            MixPanelPropertiesDictionary.Add("via", "connect");
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.billing_cycle))
            {
                MixPanelPropertiesDictionary.Add("billing_cycle", Common.SelectedVpnUsername.billing_cycle);
            }
            if (Common.SelectedVpnUsername != null && !string.IsNullOrEmpty(Common.SelectedVpnUsername.payment_gateway))
            {
                MixPanelPropertiesDictionary.Add("payment_gateway", Common.SelectedVpnUsername.payment_gateway);
            }
            _mixpanelService.FireEvent(MixpanelEvents.app_expiry_popup_shown, AtomModel.HostingID, MixPanelPropertiesDictionary);
            if (dlgRsp == MessageBoxResponse.Secondary)
            {
                _events.PublishOnUIThread(new OnShowSwitchAccountRequest());
            }
        }
        public void Handle(OnUpdateDedicatedIP message)
        {
            ShowDedicatedIP = ShowDedicatedIP; //Notify Binding
        }

        #region Filters
        /// <summary>
        /// Setting this to true clears ShowBackToCity, while false leaves it unchanged.
        /// IsFavourites is notified too because it is derived from this value. Every set is saved
        /// to settings, even if the value is unchanged.
        /// </summary>
        public bool IsAllServers
        {
            get
            {
                return _IsAllServers;
            }
            set
            {
                _IsAllServers = value;
                ShowBackToCity = !value && ShowBackToCity;
                NotifyOfPropertyChange(() => IsAllServers);
                NotifyOfPropertyChange(() => IsFavourites);
                Common.UserSettings.AllServers = _IsAllServers;
                Common.SaveSettings(true);
            }
        }
        public bool IsFavourites
        {
            get
            {
                return !IsAllServers;
            }
        }
        /// <summary>
        /// The setter takes the raw count and the getter wraps it in a label, so setting "3" makes
        /// the getter return "Favorites (3)".
        /// </summary>
        public string FavoritesCount
        {
            get
            {
                return "Favorites (" + _favoritesCount + ")";
            }
            set
            {
                _favoritesCount = value;
                NotifyOfPropertyChange(() => FavoritesCount);
            }
        }
        /// <summary>
        /// Clears the search text and disables the search bar while only favorites are shown.
        /// </summary>
        public void Favorites()
        {
            Filter = string.Empty;
            IsLocationSearchBarEnabled = false;
            ShowCities = false;
            ShowCountries = false;
            ShowFavorites = true;
            ShowBackToCity = false;
        }
        /// <summary>
        /// Replaces the filter list with a single entry: _P2PServer when P2P is on, otherwise
        /// _None. With P2P off, SetUIProperties(_None, true) then turns every server-type flag off
        /// and IsAllServers on.
        /// </summary>
        public void AllServers()
        {
            IsLocationSearchBarEnabled = true;
            ShowFavorites = false;
            ShowCountries = true;
            AtomModel.locationFilters = new List<LocationFilter>();
            var singleFilter = LocationFilter._None;
            if (IsP2PServers)
                singleFilter = LocationFilter._P2PServer;

            AtomModel.locationFilters.Add(singleFilter);

            SetUIProperties(singleFilter, true);
            ResetFilters(true);
        }
        /// <summary>
        /// The first check sets IsAllServers true only when a real filter is passed and the list is
        /// empty. For example, removing _TORServer from a list holding only that entry sets
        /// IsAllServers true and then IsTorServers false. The switch then sets just the flag for
        /// the given filter, except _None, which resets them all. Each setter saves settings, so
        /// one call can save several times.
        /// </summary>
        private void SetUIProperties(LocationFilter filter, bool value)
        {
            checkForAllServerfilter();
            if (filter != LocationFilter._None && AtomModel.locationFilters.Count <= 0)
                IsAllServers = true;
            else
                IsAllServers = false;
            switch (filter)
            {
                case LocationFilter._None:
                    IsTorServers = !value;
                    IsP2PServers = !value;
                    IsObfuscatedServers = !value;
                    IsQuantumServers = !value;
                    IsVirtualServers = !value;
                    IsAllServers = value;
                    break;
                case LocationFilter._ObfuscatedServer:
                    IsObfuscatedServers = value;
                    break;
                case LocationFilter._TORServer:
                    IsTorServers = value;
                    break;
                case LocationFilter._P2PServer:
                    IsP2PServers = value;
                    break;
                case LocationFilter._QRServer:
                    IsQuantumServers = value;
                    break;
                case LocationFilter._VirtualServer:
                    IsVirtualServers = value;
                    break;
            }
        }
        public bool IsTorServers
        {
            get
            {
                return _IsTorServers;
            }
            set
            {
                _IsTorServers = value;
                NotifyOfPropertyChange(() => IsTorServers);
                Common.UserSettings.TorServer = _IsTorServers;
                Common.SaveSettings(true);
            }
        }
        /// <summary>
        /// The filter's presence in AtomModel.locationFilters decides the direction of the toggle.
        /// The list is changed before SetUIProperties runs, because that method reads its count.
        /// ResetFilters(true) then reapplies the filters.
        /// </summary>
        public void TorServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter._TORServer))
            {
                AtomModel.locationFilters.Remove(LocationFilter._TORServer);
                SetUIProperties(LocationFilter._TORServer, false);
            }
            else
            {
                AtomModel.locationFilters.Add(LocationFilter._TORServer);
                SetUIProperties(LocationFilter._TORServer, true);
            }
            ResetFilters(true);
        }
        public bool IsVirtualServers
        {
            get
            {
                return _IsVirtualServers;
            }
            set
            {
                _IsVirtualServers = value;
                NotifyOfPropertyChange(() => IsVirtualServers);
                Common.UserSettings.VirtualServer = _IsVirtualServers;
                Common.SaveSettings(true);
            }
        }
        /// <summary>
        /// Same toggle order as for Tor: list first, then the flag, then ResetFilters(true).
        /// </summary>
        public void VirtualServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter._VirtualServer))
            {
                AtomModel.locationFilters.Remove(LocationFilter._VirtualServer);
                SetUIProperties(LocationFilter._VirtualServer, false);
            }
            else
            {
                AtomModel.locationFilters.Add(LocationFilter._VirtualServer);
                SetUIProperties(LocationFilter._VirtualServer, true);
            }
            ResetFilters(true);
        }
        public bool IsQuantumServers
        {
            get
            {
                return _IsQuantumServers;
            }
            set
            {
                _IsQuantumServers = value;
                NotifyOfPropertyChange(() => IsQuantumServers);
                Common.UserSettings.QRServer = _IsQuantumServers;
                Common.SaveSettings(true);
            }
        }
        /// <summary>
        /// Same toggle order as for Tor, for quantum-resistant servers.
        /// </summary>
        public void QuantumServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter._QRServer))
            {
                AtomModel.locationFilters.Remove(LocationFilter._QRServer);
                SetUIProperties(LocationFilter._QRServer, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter._QRServer))
                    AtomModel.locationFilters.Add(LocationFilter._QRServer);
                SetUIProperties(LocationFilter._QRServer, true);
            }
            ResetFilters(true);
        }
        /// <summary>
        /// Also copies the value into P2PServersFilter, so the filter panel's pending choice starts
        /// from the saved state.
        /// </summary>
        public bool IsP2PServers
        {
            get
            {
                return _IsP2PServers;
            }
            set
            {
                _IsP2PServers = value;
                P2PServersFilter = value;
                ShowBackToCity = !value && ShowBackToCity;
                NotifyOfPropertyChange(() => IsP2PServers);
                Common.UserSettings.P2PServer = _IsP2PServers;
                Common.SaveSettings(true);
            }
        }

        /// <summary>
        /// Holds the filter panel's pending P2P choice. It is not saved to settings; FiltersApplied
        /// commits it and FiltersCanceled reverts it.
        /// </summary>
        public bool P2PServersFilter
        {
            get
            {
                return _P2PServersFilter;
            }
            set
            {
                _P2PServersFilter = value;
                NotifyOfPropertyChange(() => P2PServersFilter);
            }
        }
        /// <summary>
        /// Same toggle order as for Tor, for P2P servers.
        /// </summary>
        public void P2PServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter._P2PServer))
            {
                AtomModel.locationFilters.Remove(LocationFilter._P2PServer);
                SetUIProperties(LocationFilter._P2PServer, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter._P2PServer))
                    AtomModel.locationFilters.Add(LocationFilter._P2PServer);
                SetUIProperties(LocationFilter._P2PServer, true);
            }
            ResetFilters(true);
        }

        public void FiltersApplied()
        {
            // Must run before AllServers, which reads IsP2PServers to choose its single filter
            // entry.
            IsP2PServers = P2PServersFilter;
            AllServers();
            IsShowFilters = false;
        }
        public void FiltersCanceled()
        {
            // Reverts the pending choice to the committed value without touching the filter list.
            P2PServersFilter = IsP2PServers;
            IsShowFilters = false;
        }

        public bool IsObfuscatedServers
        {
            get
            {
                return _IsObfuscatedServers;
            }
            set
            {
                _IsObfuscatedServers = value;
                NotifyOfPropertyChange(() => IsObfuscatedServers);
                Common.UserSettings.ObfuscatedServer = _IsObfuscatedServers;
                Common.SaveSettings(true);
            }
        }
        public void ObfuscatedServers()
        {
            if (AtomModel.locationFilters.Contains(LocationFilter._ObfuscatedServer))
            {
                AtomModel.locationFilters.Remove(LocationFilter._ObfuscatedServer);
                SetUIProperties(LocationFilter._ObfuscatedServer, false);
            }
            else
            {
                if (!AtomModel.locationFilters.Contains(LocationFilter._ObfuscatedServer))
                    AtomModel.locationFilters.Add(LocationFilter._ObfuscatedServer);
                SetUIProperties(LocationFilter._ObfuscatedServer, true);
            }
            ResetFilters(true);
        }
        #endregion
        /// <summary>
        /// Acts only when AtomModel.FreemiumCountries is set. Ordering by descending !IsLocked puts
        /// unlocked countries first while keeping their earlier relative order. For example, ranks
        /// 1 locked, 2 unlocked, 3 locked become 2, 1, 3.
        /// </summary>
        private void SortForFreemium()
        {
            if (AtomModel.FreemiumCountries != null && Countries != null)
            {
                Countries = new BindableCollection<CountryModel>(Countries.OrderByDescending(x => !x.IsLocked));
            }
        }
    }
}
