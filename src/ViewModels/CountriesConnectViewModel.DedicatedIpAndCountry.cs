/*
 * Part of the countries view model that lists a dedicated IP entry, filters the country and city
 * lists by search text, and starts connections to a dedicated IP or a country. Both connect
 * methods follow the same steps. They check the account state, ask Common.ShouldStartCOC whether
 * to go on when a session is not fully disconnected, and raise AtomModel.IsConnecting. They then
 * reset and fill status fields on both the view model and AtomModel, and await the matching
 * _atomService connect call. Search results are rebuilt from AtomModel.Countries and
 * AtomModel.Cities, narrowed by active location filters, and re-sorted by the last chosen sort
 * option.
 */
using Caliburn.Micro;
using PelvaTec.App.Models;
using PelvaTec.App.Properties;
using PelvaTec.App.UserControls;
using PelvaTec.App.UserControls.ServerList;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;
using PelvaTec.Service.Helper;
using PelvaTec.Service.Services;
using PelvaTec.SpeedTest.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        #region Dedicated IP

        /// <summary>
        /// Builds a one-entry list only when a dedicated IP host is present. Otherwise
        /// DedicatedModel and Common.DedicatedIp are left unchanged. The work runs on a pool thread
        /// so the ping lookup stays off the UI thread; a failure there is reported from the
        /// task's continuation.
        /// </summary>
        void BindDedicatedIp()
        {
            try
            {
                Task.Run(() =>
                {
                    List<DedicatedIPModel> _lstdedi = new List<DedicatedIPModel>();
                    DedicatedIPModel model = new DedicatedIPModel();
                    if (AtomModel.dedicatedIP != null)
                    {
                        if (AtomModel.dedicatedIP?.body?.dedicated_ip_detail != null)
                        {
                            if (!string.IsNullOrEmpty(AtomModel.dedicatedIP?.body?.dedicated_ip_detail.host))
                            {
                                model.Host = AtomModel.dedicatedIP?.body?.dedicated_ip_detail.host;
                                model.IP = AtomModel.dedicatedIP?.body?.dedicated_ip_detail.ip;
                                model.CountrySlug = AtomModel.dedicatedIP?.body?.dedicated_ip_detail?.country_iso;
                                // Matches the country ISO code case-insensitively, so a slug of
                                // "de" finds a country whose ISOCode is "DE"; with no match, or no
                                // country list, CountryName stays null.
                                model.CountryName = AtomModel.Countries?.FirstOrDefault(x => string.Equals(x.ISOCode, model.CountrySlug, StringComparison.OrdinalIgnoreCase))?.Name;
                                // Latency is read synchronously here on the pool thread and stored
                                // as returned.
                                model.Latency = _atomService.GetPingForDedicatedIP();
                                model.ShowPing = IsShowPingValues;
                                _lstdedi.Add(model);
                                // Common.DedicatedIp is set before the bound collection, and it is
                                // what ConnectFromDedicatedIP later reads as its target.
                                Common.DedicatedIp = model;
                                // The bound collection is replaced on the UI thread, and
                                // Dispatcher.Invoke blocks this pool thread until the assignment
                                // has run there.
                                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                {
                                    return DedicatedModel = new BindableCollection<DedicatedIPModel>(_lstdedi);
                                });
                            }
                        }
                    }
                }).ContinueWith(task => _sentryService.LoggingException(task.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // This catch only sees a failure in starting the task; exceptions thrown inside it
                // reach the continuation instead.
                _sentryService.LoggingException(e);
            }
        }

        /// <summary>
        /// Connects to the host saved in Common.DedicatedIp by BindDedicatedIp. Being async void,
        /// callers cannot await it or observe its exceptions; failures land in the catch at the end
        /// instead.
        /// </summary>
        public async void ConnectFromDedicatedIP()
        {
            try
            {
                DedicatedIPModel country = Common.DedicatedIp;

                // Expired, disabled and inactive accounts skip the connect path and get the
                // matching dialog in the else branch.
                if (!Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser)
                {
                    // A new connection is refused while connected with split tunneling on, before
                    // any connection-over-connection prompt can appear.
                    if (AtomModel.IsConnected && AtomModel.IsSplitEnable)
                    {
                        MessageBoxExtended.Show(Resources.ConnectionOverConnectionErrorMessageWithSplitTunneling, Resources.Connection, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert);
                        return;
                    }
                    if (!AtomModel.IsDisconnected)
                    {
                        // When a session is connecting or connected, ShouldStartCOC decides
                        // whether to go on with the dedicated IP; a false result ends the attempt
                        // with no state changed.
                        if (!Common.ShouldStartCOC(Common.DedicatedIp?.IP, ConnectingFrom.DedicatedIP, SelectedInterfaceScreen.ServerList, AtomModel.ConnectedTo, _mixpanelService, _sentryService)) { return; }
                    }
                    // A null target only shows a prompt in the status text; nothing else is reset.
                    if (country == null)
                    {
                        ConnectionStatus.CurrentStatus = Resources.SelectCountry;
                        return;
                    }
                    // Dedicated IP connections always go out over IKEv2, so a user with a fixed
                    // non-IKEv2 protocol is warned first. For example, with manual protocol "tcp"
                    // the warning text has "$$" replaced by "tcp"; Cancel stops here, Proceed
                    // continues and still connects with "ikev2". The slug is lower-cased first, so
                    // "IKEv2" counts as a match and skips the warning.
                    if (!Common.UserSettings.IsAutomaticProtocol && Common.UserSettings.SelectedProtocol.ProtocolSlug.ToLower() != "ikev2" && MessageBoxExtended.Show(Resources.DedicatedIpWarningMessage.Replace("$$", Common.UserSettings.SelectedProtocol.ProtocolSlug), Resources.Warning, System.Windows.MessageBoxButton.YesNo, Resources.Warning, buttonOkayText: Resources.Proceed, buttonCancelText: Resources.Cancel) == System.Windows.MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    // The dashboard is requested before the connecting check, so it shows even
                    // when the attempt is then refused as already connecting.
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                    if (!AtomModel.IsConnecting)
                    {
                        // Raised before the next await, so a second attempt meanwhile gets the
                        // message.
                        AtomModel.IsConnecting = true;
                        // With network analysis on, the speed test ring shown before connecting is
                        // hidden for this attempt.
                        if (AtomModel.IsEnableNetworkAnalysis) {
                            ShowSpeedTestProgressRingBeforeConnection = false;
                        }
                        ClearStatus();

                        await _events.PublishOnUIThreadAsync(new OnErrorMessage { IsError = false });
                        // Only the view model's IsConnected flag is cleared here;
                        // AtomModel.IsConnected keeps its value.
                        if (AtomModel.IsConnected)
                        {
                            IsConnected = false;

                        }
                        CurrentStatus = Resources.ConnectionStatusConnecting;
                        IsConnecting = true;
                        Heading = string.Empty;
                        AtomModel.IsCancelled = false;
                        // These AtomModel fields tag the attempt as a user-started dedicated IP
                        // connection from the server list; the connecting origin is also saved to
                        // the user settings as text.
                        AtomModel.LastConnectionType = ConnectingFrom.DedicatedIP;
                        AtomModel.connectingFrom = ConnectingFrom.DedicatedIP;
                        AtomModel.ConnectedTo = ConnectedTo.DedicatedIp;
                        AtomModel.selectedInterfaceScreen = SelectedInterfaceScreen.ServerList;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;
                        Common.UserSettings.ConnectingFrom = ConnectingFrom.DedicatedIP.ToString();
                        // The view model shows a location connection while AtomModel records
                        // DedicatedIp as the target.
                        ConnectedTo = Entity.Enums.ConnectedTo.Location;
                        // ClearStatus runs again after the fields above are set, then the heading
                        // is restored for the selected location.
                        ClearStatus();
                        Heading = Resources.HeadingSelectedLocation;

                        // The flag and country name come from the stored dedicated IP model, whose
                        // CountryName is null if the ISO lookup found nothing.
                        SetCountryCityFlag(new StatusModel { Country = country.CountryName, CurrentStatus = Entity.Enums.CurrentStatus.Connecting });
                        // An empty location is stored when the country name is missing, so no
                        // earlier location text is carried over.
                        if (country != null && !string.IsNullOrEmpty(country.CountryName)){
                            AtomModel.BeforeConnectionLocation = country.CountryName;

                        }else {
                            AtomModel.BeforeConnectionLocation = string.Empty;
                        }
                        // The protocol is fixed to "ikev2" whatever the user setting is; only the
                        // dedicated IP's host is passed.
                        await _atomService.ConnectDedicatedIP(country.Host, "ikev2");
                    }
                    else
                        MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert);
                }
                else
                {
                    // The first true check picks the dialog, so an expired account never sees the
                    // disabled message.
                    if (Common.IsExpiredUser)
                    {
                        // IsElteNia selects the alternative expired-account message text.
                        if (Common.IsElteNia)
                        {
                            ShowAccountDialog(Resources.GigaAccountExpiredMessage);
                        }
                        else
                        {
                            ShowAccountDialog(Resources.AccountExpiredMessage);
                        }
                    }
                    else if (Common.IsDisabledUser)
                    {
                        // The dialog's OK button reads as chat now; only that choice opens the
                        // support page in the browser and fires the live-chat analytics event with
                        // the hosting ID.
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, System.Windows.MessageBoxButton.YesNo, Resources.PelvaTecAlert, buttonOkayText: Resources.ChatNow, buttonCancelText: Resources.NotNow) == System.Windows.MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert) == System.Windows.MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Resets the shared ConnectionStatus and AtomModel flags together so neither is
                // left in a connecting or connected state; the exception itself is dropped.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.Null;
                ConnectionStatus.ConnectedTo = Entity.Enums.ConnectedTo.Null;
                return;
            }
        }
        #endregion
        /// <summary>
        /// Rebuilds the country and city lists from the search text in Filter. Nothing happens
        /// unless both the country and city lists have entries, and any exception is swallowed,
        /// leaving whichever collections were last assigned.
        /// </summary>
        void SearchCountry()
        {
            try
            {
                if (AtomModel.Countries.Any() && AtomModel.Cities.Any())
                {

            if (Filter.Length >= 1)
            {
                // Name matching is a case-insensitive substring test, so "an" matches both
                // "France" and "Canada"; countries keep their Rank order.
                Countries = new BindableCollection<CountryModel>(AtomModel.Countries.Where(x => x.Name.ToLower().Contains(Filter.ToLower())).OrderBy(x => x.Rank));
                
                // Cities with a known latency come first, lowest first, and zero latency goes
                // last, because false sorts before true. Latencies 0, 40 and 15 come out as 15,
                // 40, 0.
                Cities = new BindableCollection<CityModel>(AtomModel.Cities.Where(x => x.Name.ToLower().Contains(Filter.ToLower())).OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));
                        // Location filters apply only when at least one is set and None is not
                        // among them.
                        if (AtomModel.locationFilters != null && AtomModel.locationFilters.Count > 0 && !AtomModel.locationFilters.Contains(LocationFilter.None))
                        {
                            Countries = applyFilterOnCountrySearch(Countries);
                            Cities = applyFilterOnCitySearch(Cities);
                        }
                        // Favorite marks are set on a pool thread after the lists are bound. Each
                        // city is looked up by name among the Common.lstFavoriteLocation entries
                        // flagged as cities, and is marked or unmarked to match.
                        Task.Run(() =>
                        {
                            if (Cities.Any())
                            {
                                foreach (var city in Cities)
                                {
                                    var ct = Cities.FirstOrDefault(x => x.Name == city.Name);
                                    var fCity = Common.lstFavoriteLocation.Where(x => x.Name == ct.Name && x.IsCity)?.FirstOrDefault();
                                    if (fCity != null && fCity.IsCity)
                                    {
                                        ct.FavImgSource = Resources.FavoriteIconSelected;
                                        ct.IsFavorite = true;
                                    }
                                    else
                                    {
                                        ct.FavImgSource = Resources.FavoriteIconUnSelected;
                                        ct.IsFavorite = false;
                                    }
                                }
                            }
                        });
                        ShowCountries = true;
                        // Cities are shown only when the login reply says the user is not
                        // freemium; with no login reply or body the expression falls back to
                        // false.
                        ShowCities = !Common.loginReply?.body?.IsFreemium ?? false;
                        IsAllServers = true;
                        ShowBackToCity = false;
                        ShowFavorites = false;
                    }
                    else if (Filter.Length < 1)
                    {
                        // With an empty filter, a view showing only one country's cities is
                        // rebound to SelectedCountry. Otherwise the full country list returns in
                        // Rank order, with any location filters applied again.
                        if (ShowCities && !ShowCountries)
                        {
                            BindCity(SelectedCountry);
                        }
                        else
                        {
                            ShowCities = false;
                            Countries = new BindableCollection<CountryModel>(AtomModel.Countries.OrderBy(x => x.Rank));
                            if (AtomModel.locationFilters != null && !AtomModel.locationFilters.Contains(LocationFilter.None))
                            {
                                Countries = applyFilterOnCountrySearch(Countries);
                            }
                        }
                    }
                    // The saved sort option is reapplied after every search, with popularity as
                    // the default when none is saved.
                    if (Extensions.IsStringNotNullorEmptyorWhitespace(Common.UserSettings.LastSortedOption))
                    {
                        SortLocation(Common.UserSettings.LastSortedOption);
                    }
                    else
                    {
                        SortLocation(Resources.SortByPopularity);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Marks the country as the recommended one, then takes the normal country connect path,
        /// which carries the flag with it.
        /// </summary>
        public void ConnectFastestCountry(CountryModel country)
        {
            country.IsRecommendedCountry = true;
            ConnectCountry(country);
        }

        /// <summary>
        /// Connects to a country after the premium, subscription and account checks pass.
        /// Auto-connect on launch records the system as the initiator, and ShouldIgnoreQRFilter
        /// skips ApplyFilter. Deep links send no filter flags, and IsProtcolChange is passed on to
        /// ShouldStartCOC.
        /// </summary>
        public async void ConnectCountry(CountryModel country, bool IsFromAutoConnectOnLaunch = false, bool ShouldIgnoreQRFilter = false, bool IsFromDeepLinks = false, bool IsProtcolChange = false)
        {
            try
            {
                // For freemium users a locked country leads straight to the buy premium prompt,
                // whichever status the selected VPN user has.
                if (IsFreemium)
                {
                    if ((
                        (Common.SelectedVpnUsername?.status == UserStatusCode.TryTimedOut.ToString() && country.IsLocked)
                        ||
                        (Common.SelectedVpnUsername?.status != UserStatusCode.TryTimedOut.ToString() && country.IsLocked)
                        )
                    )
                    {
                        Common.ShowBuyPremium();
                        return;
                    }
                }
                // When ValidatePremium fails, only locked countries stop here; unlocked ones go on
                // to the subscription check.
                if (!Common.ValidatePremium(country.IsLocked))
                {
                    if (country.IsLocked)
                    {
                        return;
                    }
                }

                // Users with no subscription, or with an expired, disabled or inactive account,
                // get the matching prompt in the else branch instead of a connection.
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser)
                {
                    if (!ShouldIgnoreQRFilter)
                    {
                        ApplyFilter(country);
                    }

                    var connectedTo = AtomModel.ConnectedTo;
                    // GetSelectedInterfaceScreenForCountry picks the interface screen and, through
                    // its out parameter, the ConnectedTo value for this country; it replaces the
                    // initial value of connectedTo.
                    var interfaceScreenType = GetSelectedInterfaceScreenForCountry(country, AtomModel.ConnectedTo, out connectedTo);
                    if (!AtomModel.IsDisconnected)
                    {
                        // A false result from ShouldStartCOC ends the attempt while a session is
                        // still active, before any status changes.
                        if (!Common.ShouldStartCOC(country.Name, ConnectingFrom.SelectedLocation, interfaceScreenType, connectedTo, _mixpanelService, _sentryService, IsProtcolChange)) { return; }
                    }

                    if (country == null)
                    {
                        ConnectionStatus.CurrentStatus = Resources.SelectCountry;
                        return;
                    }
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage { ShowDashboard = true });
                    if (!AtomModel.IsConnecting)
                    {
                        // Raised before the next await, so a second attempt meanwhile gets the
                        // message.
                        AtomModel.IsConnecting = true;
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
                        AtomModel.LastConnectionType = ConnectingFrom.SelectedLocation;
                        AtomModel.connectingFrom = ConnectingFrom.SelectedLocation;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.User;
                        Common.UserSettings.ConnectingFrom = ConnectingFrom.SelectedLocation.ToString();
                        // Auto-connect on launch overrides the initiator set just above, so the
                        // attempt is recorded as started by the system.
                        if (IsFromAutoConnectOnLaunch)
                        {
                            AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.System;
                        }
                        AtomModel.selectedInterfaceScreen = interfaceScreenType;
                        AtomModel.ConnectedTo = connectedTo;
                        ConnectedTo = Entity.Enums.ConnectedTo.Location;
                        ClearStatus();
                        Heading = Resources.HeadingSelectedLocation;
                        SetCountryCityFlag(new StatusModel { Country = country.Name, CurrentStatus = Entity.Enums.CurrentStatus.Connecting });
                        // The protocol passed on is "Automatic" when automatic selection is on;
                        // otherwise it is the selected protocol's Name rather than its slug.
                        string protocolSlug=string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            protocolSlug = "Automatic";
                        }
                        else
                        {
                           protocolSlug= Common.UserSettings.SelectedProtocol.Name;
                        }
                        AtomModel.LastConnectionLocationFilters = new LocationFilters();
                        AtomModel.LastConnectionLocationFilters.IsObfFilter = country.AddedWithObfFilter;
                        AtomModel.LastConnectionLocationFilters.IsQRFilter = country.AddedWithQRFilter;
                        AtomModel.LastConnectionLocationFilters.IsP2PFilter = country.AddedWithP2pFilter;
                        // Deep-link connections pass null for all five filter flags, so the
                        // country's filter markings are not applied to them.
                        if (IsFromDeepLinks)
                        {
                            await _atomService.ConnectCountry(country.CountrySlug, protocolSlug, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, country.NasIdentifier, country.GotThumbsUp, country.GotThumbsDown, false, null, null, null, null, null); 
                        }
                        else
                        {
                            await _atomService.ConnectCountry(country.CountrySlug, protocolSlug, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom, country.NasIdentifier, country.GotThumbsUp, country.GotThumbsDown, false, country.AddedWithObfFilter, country.AddedWithTorFilter, country.AddedWithQRFilter, country.AddedWithP2pFilter,country.AddedWithVirtualFilter);
                        }
                    }
                    else
                        MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert);
                }
                else
                {

                    // The checks run in a fixed order, so a user with no subscription gets the
                    // purchase prompt even if the account is also expired.
                    if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsExpiredUser)
                    {
                        ShowAccountDialog(Common.AccountExpiredMessage);
                    }
                    else if (Common.IsDisabledUser)
                    {
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, System.Windows.MessageBoxButton.YesNo, Resources.PelvaTecAlert, buttonOkayText: Resources.ChatNow, buttonCancelText: Resources.NotNow) == System.Windows.MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                    else if (Common.IsInActiveUser)
                    {
                        if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, System.Windows.MessageBoxButton.OK, Resources.PelvaTecAlert) == System.Windows.MessageBoxResult.OK)
                        {
                            Helper.BrowserHelper.OpenBrowser(string.Empty, "https://www.vendor.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Same reset as in ConnectFromDedicatedIP: both status holders lose their
                // connecting, connected and ConnectedTo states, and the exception is not logged
                // here.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.Null;
                ConnectionStatus.ConnectedTo = Entity.Enums.ConnectedTo.Null;
                return;
            }
        }
    }
}
