/*
 * Handles the user's requests to connect to a channel, a country or a city, shows the city list
 * for one country, and adds or removes favorites. Each connect path first checks the account
 * (subscription, expiry, disabled, and for side-panel requests also inactive) and then the shared
 * AtomModel.IsConnecting flag, before it sets the static connection state and calls the connection
 * service. ConnectLocationFromSidePanel turns a recent or favorite LocationModel into a city,
 * country or channel model and hands it to ConnectCity, ConnectCountry or ConnectChannel. Every
 * connect and list method catches any exception and resets both ConnectionStatus and AtomModel to
 * not connected and not connecting, with ConnectedTo set to None, so a failed attempt leaves no
 * flag that blocks the next one. The favorite methods copy their model into a LocationModel, tag
 * it with the screen it came from, and pass it to MarkRemoveFavorites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using PelvaTec.App.Helper;
using PelvaTec.App.Models;
using PelvaTec.App.UserControls;
using PelvaTec.App.Helpers;
using PelvaTec.App.Extension;
using PelvaTec.Entity.Models;
using PelvaTec.Entity.Enums;
using PelvaTec.Service;
using PelvaTec.Service.Contracts;
using Sentry;
using PelvaTec.Core;
using PelvaTec.Service.Helper;
using PelvaTec.App.Properties;
using System.Windows.Controls;

namespace PelvaTec.App.ViewModels
{
    public partial class CountriesConnectViewModel : ConnectionStatus, IHandle<OnUpdateDedicatedIP>, IHandle<OnClearPreference>, IHandle<ShowP2PLocations>
    {
        #region Connect/Disconnect Country Methods
        /// <summary>
        /// Async void, so callers do not wait for the connection, and any exception, including one
        /// from the awaited service call, ends in the catch block below rather than reaching the
        /// caller.
        /// </summary>
        public async void ConnectChannel(ChannelModel channel, bool IsDeeplink = false)
        {
            try
            {
                // When premium validation fails, only a locked channel stops here, and it stops
                // without any message; an unlocked channel goes on to the account checks.
                if (!Common.ValidatePremium(channel.IsLocked))
                {
                    if(channel.IsLocked == true)
                    return;
                }
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser)
                {
                    // The model's ConnectedTo is read before anything changes and written back
                    // further down. This means a caller such as ConnectLocationFromSidePanel,
                    // which sets Recents or Favorites first, keeps that tag on AtomModel, while
                    // the view model's own ConnectedTo becomes Channel.
                    var prev = AtomModel.ConnectedTo;
                    var interfaceScreenType = SelectedInterfaceScreen.ServerList;
                    // When a connection already exists or is in progress, ShouldStartCOC decides
                    // whether to switch to this channel; a false result returns before any state
                    // is changed.
                    if (!AtomModel.IsDisconnected)
                    {
                        if (!Common.ShouldStartCOC(
                                    channel.Name,
                                    ConnectingFrom.Country,
                                    interfaceScreenType,
                                    prev,
                                    _mixpanelService,
                                    _sentryService))
                        {
                            return;
                        }
                    }
                    if (channel == null)
                    {
                        CurrentStatus = Resources.SelectCountry;
                        return;
                    }

                    // This is published before the IsConnecting check, so the dashboard is
                    // requested even when the "already connecting" alert follows.
                    await _events.PublishOnUIThreadAsync(new OnLoginAttemptMessage() { ShowDashboard = true });

                    if (!AtomModel.IsConnecting)
                    {
                        // The flag is raised before any await. A second request made during the
                        // awaits reaches the "already connecting" alert instead of starting
                        // another connection.
                        AtomModel.IsConnecting = true;
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ShowSpeedTestProgressRingBeforeConnection = false;
                        }

                        ClearStatus();
                        await _events.PublishOnUIThreadAsync(new OnErrorMessage() { IsError = false });

                        // Clears the view model's connected state so the UI shows connecting, not
                        // the old connection, while the new one is set up.
                        if (AtomModel.IsConnected)
                            IsConnected = false;

                        CurrentStatus = Resources.ConnectionStatusConnecting;
                        IsConnecting = true;

                        Heading = string.Empty;
                        AtomModel.IsCancelled = false;
                        // The request is recorded as a Custom connection both on AtomModel and in
                        // the persisted user settings.
                        AtomModel.LastConnectionType = ConnectingFrom.Custom;
                        AtomModel.connectingFrom = ConnectingFrom.Custom;
                        AtomModel.connectionInitiatedBy = ConnectionInitiatedBy.Countries;
                        Common.UserSettings.ConnectingFrom = ConnectingFrom.Custom.ToString();
                        AtomModel.selectedInterfaceScreen = interfaceScreenType;
                        AtomModel.ConnectedTo = prev;
                        // ConnectLocationFromSidePanel reads this name to reconnect when it gets a
                        // null location, but only if no last city or country name is set.
                        AtomModel.LastConnectedChannelName = channel.Name;
                        ConnectedTo = Entity.Enums.ConnectedTo.Channel;
                        ClearStatus();
                        Heading = Resources.HeadingSelectedLocation;

                        Common.UserSettings.LastConnectedCustomShortcutName = channel.Name;

                        SetCountryCityFlag(new StatusModel()
                        {
                            Country = channel.Name,
                            CurrentStatus = Entity.Enums.CurrentStatus.Connecting,
                            ConnectingFrom = Entity.Models.AtomModel.connectingFrom
                        });

                        // The protocol name sent to the service is the literal "Automatic" when
                        // automatic protocol selection is on; otherwise it is the name of the
                        // selected protocol.
                        var protocolName = string.Empty;
                        if (Common.UserSettings.IsAutomaticProtocol)
                        {
                            protocolName = "Automatic";
                        }
                        else
                        {
                            protocolName = Common.UserSettings.SelectedProtocol.Name;
                        }

                        // An empty filter set replaces any filters left by an earlier location
                        // connection, so none of them apply to this channel.
                        AtomModel.LastConnectionLocationFilters = new LocationFilters();
                        if (IsDeeplink == true)
                        {
                            AtomModel.LastConnectionType = ConnectingFrom.Custom;
                            AtomModel.connectingFrom = ConnectingFrom.Custom;
                        }
                        await _atomService.ConnectChannel(channel.Name, protocolName, Common.UserSettings.IsConnectToFallback, AtomModel.connectingFrom);
                        // Stored only after the service call returns without throwing; if the call
                        // fails, the catch block resets the state instead and this value is not
                        // updated.
                        Common.ChannelUrlAfterConnection = channel.ChannelUrl;
                    }
                    else
                    {
                        // Shown when a connection is already being made; no connection state is
                        // touched in this case.
                        MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Resources.PelvaTecAlert);
                    }
                }
                else
                {
                    // The account problems are checked in a fixed order: no subscription first,
                    // then expired, then disabled. Only the first match is shown.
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
                        // Only when the dialog returns OK does the support page open and the
                        // "app_route_live_chat" Mixpanel event fire with the hosting ID.
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vpnsupport.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Resets both the static ConnectionStatus and AtomModel to idle. Without this,
                // AtomModel.IsConnecting could stay true and every later request would only get
                // the "already connecting" alert. The exception itself is not logged.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.None;
                ConnectionStatus.ConnectedTo = Entity.Enums.ConnectedTo.None;
            }
        }

        /// <summary>
        /// Tags the side-panel request as coming from Recents; ConnectChannel keeps this tag on
        /// AtomModel.
        /// </summary>
        public void ConnectRecentFromSidePanel(LocationModel location)
        {
            ConnectLocationFromSidePanel(location, ConnectedTo.Recents);
        }

        /// <summary>
        /// Same as the recents entry point, but the request is tagged as Favorites.
        /// </summary>
        public void ConnectFavoriteFromSidePanel(LocationModel location)
        {
            ConnectLocationFromSidePanel(location, ConnectedTo.Favorites);
        }

        /// <summary>
        /// Synchronous. It only chooses a target and calls ConnectCity, ConnectCountry or
        /// ConnectChannel; it does not set IsConnecting itself. ConnectChannel is async void and
        /// returns at its first await, so this method can finish before the connection does.
        /// </summary>
        public void ConnectLocationFromSidePanel(LocationModel location, ConnectedTo connectedTo, bool IsFromAutoConnectOnLaunch = false, bool IsProtcolChange = false)
        {
            try
            {
                // Unlike ConnectChannel, this check also rejects inactive users.
                if (Common.HasSubscription && !Common.IsExpiredUser && !Common.IsDisabledUser && !Common.IsInActiveUser)
                {
                    if (!AtomModel.IsConnecting)
                    {
                        if (AtomModel.IsEnableNetworkAnalysis)
                        {
                            ShowSpeedTestProgressRingBeforeConnection = false;
                        }

                        // Set before dispatching so the chosen connect method sees the Recents or
                        // Favorites tag.
                        AtomModel.ConnectedTo = connectedTo;
                        // A null location means reconnect to the last location, in this priority:
                        // city, then country, then channel. For example, if both a last city name
                        // and a last country name are set, the city is used. If none of the three
                        // is set, nothing happens.
                        if (location == null)
                        {
                            var loc = new LocationModel();
                            if (!string.IsNullOrEmpty(AtomModel.LastConnectedCityName))
                            {
                                AtomModel.connectingFrom = ConnectingFrom.City;

                                // The match is the first city whose name is exactly equal to the
                                // stored name.
                                var city = AtomModel.Cities.Where(x => x.Name == AtomModel.LastConnectedCityName)?.FirstOrDefault();
                                city.CopyProperties(loc);
                                loc.IsCity = true;
                                ConnectCity(city, IsFromAutoCaonnectOnLaunch: IsFromAutoConnectOnLaunch, IsProtcolChange: IsProtcolChange, ShouldIgnoreQRFilter: true);
                            }
                            else if (!string.IsNullOrEmpty(AtomModel.LastConnectedCountryName))
                            {
                                AtomModel.connectingFrom = ConnectingFrom.Country;

                                var country = AtomModel.Countries.Where(x => x.Name == AtomModel.LastConnectedCountryName)?.FirstOrDefault();
                                country.CopyProperties(loc);
                                ConnectCountry(country, IsFromAutoConnectOnLaunch, true, false, IsProtcolChange);
                            }
                            else if (!string.IsNullOrEmpty(AtomModel.LastConnectedChannelName))
                            {
                                AtomModel.connectingFrom = ConnectingFrom.Custom;

                                var channel = AtomModel.Channels.Where(x => x.Name == AtomModel.LastConnectedChannelName)?.FirstOrDefault();
                                channel.CopyProperties(loc);
                                loc.IsChannel = true;
                                ConnectChannel(channel);
                            }
                        }
                        else if (location.IsCity)
                        {
                            var city = new CityModel();
                            location.CopyProperties(city);
                            if (location.City == null)
                            {
                                location.CopyProperties(city);
                            }
                            else
                            {
                                city = location.City;
                            }
                            ConnectCity(city, IsFromAutoCaonnectOnLaunch: IsFromAutoConnectOnLaunch, IsProtcolChange: IsProtcolChange, ShouldIgnoreQRFilter: true);
                        }
                        else if (location.IsChannel)
                        {
                            // location.Channel is used if present, and the location's properties
                            // are then copied over it, so the location's values win.
                            var channel = new ChannelModel();
                            if(location.Channel != null)
                            {
                                channel = location.Channel;
                            }
                            location.CopyProperties(channel);

                            // A channel whose name is not in the current AtomModel.Channels list
                            // gets an alert, and no connection is made.
                            if (AtomModel.Channels.FirstOrDefault(x => x.Name == channel.Name) == null)
                            {
                                MessageBoxExtended.Show("This channel is not provided by the selected protocol", "Alert", MessageBoxButton.OK, "", false, "", "");
                                return;
                            }

                            ConnectChannel(channel, false);
                        }
                        else
                        {
                            // Any location that is neither a city nor a channel is treated as a
                            // country.
                            var country = new CountryModel();
                            location.CopyProperties(country);
                            ConnectCountry(country, IsFromAutoConnectOnLaunch, true, false, IsProtcolChange);
                        }
                    }
                    else
                    {
                        MessageBoxExtended.Show(Resources.ValidationAlreadyConnectingMessage, Resources.MessageBoxConnectionCaption, MessageBoxButton.OK, Resources.PelvaTecAlert);
                    }
                }
                else
                {
                    if (!Common.HasSubscription)
                    {
                        ShowAccountWithNoSubscriptionMessage(PurchasePopupVia.connect);
                    }
                    else if (Common.IsExpiredUser)
                    {
                        // The dialogs are queued on the UI dispatcher with InvokeAsync, so they
                        // show on the UI thread and this method returns without waiting for the
                        // user.
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            ShowAccountDialog(Common.AccountExpiredMessage);
                        });
                    }
                    else if (Common.IsDisabledUser)
                    {
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                        if (MessageBoxExtended.Show(Resources.AccountDisabledMessage, Resources.AccountDisabled, MessageBoxButton.YesNo, Resources.PelvaTecAlert, false, Resources.ChatNow, Resources.NotNow) == MessageBoxResult.OK)
                        {
                            BrowserHelper.OpenBrowser("", "https://www.vpnsupport.example/support/");
                            _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                            }
                        });
                    }
                    else if (Common.IsInActiveUser)
                    {
                        Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            if (MessageBoxExtended.Show(Resources.AccountInActiveMessage, Resources.AccountInActive, MessageBoxButton.OK, Resources.PelvaTecAlert) == MessageBoxResult.OK)
                            {
                                BrowserHelper.OpenBrowser("", "https://www.vpnsupport.example/support/");
                                _mixpanelService.FireEvent("app_route_live_chat", AtomModel.HostingID);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Same reset as in ConnectChannel; an exception thrown before the connect method
                // sets its flags still clears any state left over.
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.None;
                ConnectionStatus.ConnectedTo = Entity.Enums.ConnectedTo.None;
            }
        }

        /// <summary>
        /// Switches the panel from countries to the cities of one country. Unlike ConnectChannel, a
        /// failed premium check always shows the buy-premium prompt and returns, whatever the
        /// IsLocked value.
        /// </summary>
        public async void BindCity(CountryModel country)
        {
            if (!Common.ValidatePremium(country.IsLocked))
            {
                Common.ShowBuyPremium();
                return;
            }
            try
            {
                if (country == null)
                {
                    ConnectionStatus.CurrentStatus = Resources.SelectCountry;
                    return;
                }

                // While a connection is in progress the call does nothing, so the list does not
                // change during connecting.
                if (!AtomModel.IsConnecting)
                {
                    // The search filter is cleared before the city list is built.
                    Filter = "";
                    ShowCities = true;
                    ShowCountries = false;

                    // Cities belong to a country when their CountrySlug matches the country's
                    // CountrySlug.
                    List<CityModel> allCities = AtomModel.Cities?.Where(x => x.CountrySlug == country.CountrySlug)?.ToList();
                    // When the country has no matching cities, Cities ends up as an empty
                    // collection.
                    if (allCities == null || allCities?.Count == 0)
                    {
                        allCities = new List<CityModel>();
                        Cities = allCities == null ? new BindableCollection<CityModel>(AtomModel.Cities.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency)) : new BindableCollection<CityModel>();
                    }
                    else
                    {
                        // Sorting on Latency == 0 puts cities with a measured latency first, in
                        // ascending order, and unmeasured ones last. Example: latencies 0, 40, 15
                        // become 15, 40, 0.
                        Cities = new BindableCollection<CityModel>(allCities.OrderBy(x => x.Latency == 0).ThenBy(x => x.Latency));
                    }

                    // The search filter is applied to the sorted list; it was just set to an empty
                    // string.
                    Cities = applyFilterOnCitySearch(Cities);
                    // A city is marked as a favorite when lstFavoriteLocation has an entry with
                    // the same name and IsCity set. The match uses the name only, not the country.
                    foreach (var city in Cities)
                    {
                        var ct = Cities.FirstOrDefault(x => x.Name == city.Name);
                        var location = Common.lstFavoriteLocation.Where(x => x.Name == ct.Name && x.IsCity)?.FirstOrDefault();

                        if (location != null && location.IsCity)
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
                    SelectedCountry = country;
                    ShowBackToCity = true;
                    if (Cities != null && Cities.Count > 0)
                    {
                        // Select is used for its side effect, and ToList forces it to run, so
                        // ShowPing is set on every city to the current ping display setting.
                        Cities.Select(c =>
                        {
                            c.ShowPing = IsShowPingValues;
                            return c;
                        }).ToList();
                    }
                    // Logs a Mixpanel "app_cities_viewed" event with the selected country's name.
                    var dict = new MixpanelProperties().MixPanelPropertiesDictionary;
                    dict.Add("country", SelectedCountry.Name);
                    _mixpanelService.FireEvent("app_cities_viewed", AtomModel.HostingID, dict);
                }
            }
            catch (Exception ex)
            {
                ConnectionStatus.IsConnecting = false;
                ConnectionStatus.IsConnected = false;
                ConnectionStatus.ClearStatus();
                AtomModel.IsConnected = false;
                AtomModel.IsConnecting = false;
                AtomModel.ConnectedTo = Entity.Enums.ConnectedTo.None;
                ConnectionStatus.ConnectedTo = Entity.Enums.ConnectedTo.None;
            }
        }

        /// <summary>
        /// Returns to the country list: SelectedCountry becomes an empty model and SearchCountry
        /// rebuilds the list. Exceptions are ignored.
        /// </summary>
        public void BackToCountry()
        {
            try
            {
                ShowCities = false;
                ShowBackToCity = false;
                ShowCountries = true;
                SelectedCountry = new CountryModel();
                SearchCountry();
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region MarkRemove

        /// <summary>
        /// Each favorite handler passes a tag naming the screen the toggle came from, here
        /// "Fastest", and ignores any exception.
        /// </summary>
        public void MarkRemoveFastestFavorites(LocationModel location)
        {
            try
            {
                MarkRemoveFavorites(location, "Fastest");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same premium gate as ConnectChannel: a failed check stops only a locked country, and it
        /// stops silently.
        /// </summary>
        public void MarkRemoveCountryFavorites(CountryModel country)
        {
            if (!Common.ValidatePremium(country.IsLocked))
            {
                if (country.IsLocked == true)
                return;
            }
            try
            {
                var locModel = new LocationModel();
                // The country is copied into a LocationModel because MarkRemoveFavorites works on
                // LocationModel.
                country.CopyProperties(locModel);
                MarkRemoveFavorites(locModel, "Location");
                // After the toggle, the country's IsFavorite value is copied to the entry in
                // AtomModel.Countries with the same slug, so that list shows the same state when
                // it holds a different instance.
                var parentCountry = AtomModel.Countries.Where(x => x.CountrySlug == country.CountrySlug)?.FirstOrDefault();
                if (parentCountry != null)
                    parentCountry.IsFavorite = country.IsFavorite;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The dashboard version has no premium check and does not update AtomModel.Countries.
        /// </summary>
        public void MarkRemoveDashboardFavorites(CountryModel country)
        {
            try
            {

                var locModel = new LocationModel();
                country.CopyProperties(locModel);
                MarkRemoveFavorites(locModel, "Dashboard");
            }
            catch (Exception ex)
            {
            }
        }

        public void MarkRemoveDashboardCityFavorites(CityModel city)
        {
            try
            {

                var locModel = new LocationModel();
                city.CopyProperties(locModel);
                // IsCity is set after the copy so the copy cannot overwrite it. The favorite is
                // then stored as a city, which BindCity's favorite lookup needs because it matches
                // on IsCity.
                locModel.IsCity = true;
                MarkRemoveFavorites(locModel, "Dashboard");
            }
            catch (Exception ex)
            {
            }
        }

        public void MarkRemoveCityFavorites(CityModel city)
        {
            try
            {
                var locModel = new LocationModel();
                // As on the dashboard, IsCity is set after the copy, and the favorite is tagged
                // "Location".
                city.CopyProperties(locModel); locModel.IsCity = true;
                MarkRemoveFavorites(locModel, "Location");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The one-argument overload tags the toggle as "Recent".
        /// </summary>
        public void MarkRemoveFavorites(LocationModel location)
        {
            MarkRemoveFavorites(location, "Recent");
        }
        #endregion
    }
}
