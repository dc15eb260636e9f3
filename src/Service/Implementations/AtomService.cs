/*
 * Connects the program's screens to the VPN SDK's VpnManager. Catalogue queries take one snapshot
 * of the current manager and map its protocols, cities, countries and channels into the program's
 * models, locking entries for the free plan. Each connect method builds a DialContext around a
 * DialRequest; DialAsync stores it as the last dial, tags the request with it, and hands it to the
 * SDK. The SDK's StateChanged callbacks find the context again through Request.Tag, update the
 * static AtomModel and raise the status events. Initialize may run before or after SetCredentials
 * and RegisterEvents, because both are stored under _sync and replayed on each new manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PelvaTec.App.Properties;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.Service.Contracts;
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;
using VpnSdk;

namespace PelvaTec.Service.Implementations
{
    /// <summary>
    /// The program's side of the VPN SDK. It hands the SDK's catalogue out as the program's
    /// models, dials with the protocol the caller chose and the VPN account from AtomModel, keeps
    /// AtomModel's connection state, and raises the SDK's states, packet counters and speed
    /// measurements as the events the screens handle.
    /// </summary>
    public class AtomService : IAtomService
    {
        #region Fields

        /// <summary>
        /// Where the flag images named by the catalogue live.
        /// </summary>
        private const string FlagAssetPath = "pack://application:,,,/assets/flags/";

        /// <summary>
        /// Guards _vpnManager, the event and credential fields and _lastDial; AtomModel,
        /// FreemiumCountries and the events are not covered by it.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Replaced by each successful Initialize; read through Manager or under _sync so that one
        /// operation works with a single instance.
        /// </summary>
        private VpnManager _vpnManager;
        /// <summary>
        /// Set by RegisterEvents and never cleared, so every manager that Initialize publishes
        /// later gets the handlers too.
        /// </summary>
        private bool _eventsRequested;
        /// <summary>
        /// Applies to the current _vpnManager only; Initialize resets it when it publishes a new
        /// instance, and AttachEvents uses it to hook each instance at most once.
        /// </summary>
        private bool _eventsAttached;
        /// <summary>
        /// Tells "never set" apart from credentials that are null, so Initialize passes credentials
        /// to a new manager only after SetCredentials was called.
        /// </summary>
        private bool _credentialsGiven;
        private string _username;
        private string _password;

        /// <summary>
        /// The last dial, kept for a redial after the kill switch or an unable-to-browse prompt.
        /// </summary>
        private DialContext _lastDial;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised from OnStateChanged, on whatever thread the SDK uses for StateChanged, or on the
        /// dialing thread when no SDK exists; handlers that touch the UI must marshal to it
        /// themselves.
        /// </summary>
        public event Action<StatusModel> StatusChanged;

        /// <summary>
        /// Raised once per Initialize call, on a pool thread, after AtomModel.ISSDKInitialized
        /// holds the outcome.
        /// </summary>
        public event Action<InitializingStatusModel> InitializingStatusChanged;

        /// <summary>
        /// Raised after a session that had connected is closed, for the recent locations.
        /// </summary>
        public event Action<AfterConnectionModel> DisconnectedOccured;

        /// <summary>
        /// Carries only the traffic figures and their units, with CurrentStatus set to Connected;
        /// no location fields are filled.
        /// </summary>
        public event Action<StatusModel> PacketTransmitOccured;

        /// <summary>
        /// Raised twice for each successful measurement with the same object: first with the type
        /// that carries the result, then with the type that ends the process.
        /// </summary>
        public event Action<SpeedMeasurement, SpeedMeasurementType> SpeedMeasurmentData;

        /// <summary>
        /// The message is null when a pre-connection measurement returns no report without
        /// throwing.
        /// </summary>
        public event Action<string, SpeedMeasurementType> SpeedMeasurementError;

        #endregion Events

        #region Set-up

        /// <summary>
        /// Starts the SDK with the application's secret key and namespace and its catalogue, then
        /// raises InitializingStatusChanged with the outcome. Credentials and event registrations
        /// made before carry over to the new SDK instance.
        /// </summary>
        public Task Initialize(string secretKey, string vpnNamespace)
        {
            // Any failure inside the try block turns into isSuccess = false and an event, not a
            // faulted task.
            return Task.Run(() =>
            {
                bool isSuccess;
                try
                {
                    // If loading the catalogue or constructing the manager throws, nothing is
                    // published and any previous manager stays in use.
                    var manager = new VpnManager(secretKey, vpnNamespace, Catalogue.Load(Catalogue.DefaultPath));
                    bool credentialsGiven;
                    string username, password;
                    // The credentials are read under the lock but applied outside it, and before
                    // publication, so the new instance already holds the account when other
                    // threads first see it.
                    lock (_sync)
                    {
                        credentialsGiven = _credentialsGiven;
                        username = _username;
                        password = _password;
                    }
                    if (credentialsGiven)
                    {
                        manager.SetCredentials(username, password);
                    }
                    VpnManager previous;
                    lock (_sync)
                    {
                        // Published with its handlers attached, so no dial finds it without them.
                        previous = _vpnManager;
                        _vpnManager = manager;
                        // The flag described the old instance; clearing it lets AttachEvents hook
                        // the new one when RegisterEvents was called earlier.
                        _eventsAttached = false;
                        if (_eventsRequested)
                        {
                            AttachEvents();
                        }
                    }
                    if (previous != null)
                    {
                        // Its tunnel is closed while the handlers still listen, so the screens see it.
                        previous.Dispose();
                        // Once the handlers are detached, late events from the old instance no
                        // longer reach OnStateChanged or OnPacketsTransmitted.
                        previous.StateChanged -= OnStateChanged;
                        previous.PacketsTransmitted -= OnPacketsTransmitted;
                    }
                    isSuccess = true;
                }
                catch (Exception exception)
                {
                    Log(exception);
                    isSuccess = false;
                }
                // Written as false on failure even when an earlier manager is still published and
                // serving.
                AtomModel.ISSDKInitialized = isSuccess;
                InitializingStatusChanged?.Invoke(new InitializingStatusModel { IsInitializingSuccess = isSuccess });
            });
        }

        /// <summary>
        /// Gives the SDK the VPN account in AtomModel.Username and AtomModel.Password.
        /// </summary>
        public void SetCredentials()
        {
            // AtomModel is read once, at call time; later changes reach the SDK only through
            // another call.
            var username = AtomModel.Username;
            var password = AtomModel.Password;
            VpnManager manager;
            lock (_sync)
            {
                _username = username;
                _password = password;
                // The stored copy lets Initialize give a later manager the same account.
                _credentialsGiven = true;
                manager = _vpnManager;
            }
            // Outside the lock: the SDK takes its own.
            manager?.SetCredentials(username, password);
        }

        /// <summary>
        /// Starts forwarding the SDK's states and counters; also to an SDK initialized later.
        /// </summary>
        public void RegisterEvents()
        {
            // Inside the lock, a concurrent Initialize either sees _eventsRequested or has already
            // published a manager that AttachEvents hooks here, so neither a miss nor a double
            // attach can occur.
            lock (_sync)
            {
                _eventsRequested = true;
                AttachEvents();
            }
        }

        /// <summary>
        /// Callers must hold _sync. Does nothing while no manager exists.
        /// </summary>
        private void AttachEvents()
        {
            if (_vpnManager != null && !_eventsAttached)
            {
                _vpnManager.StateChanged += OnStateChanged;
                _vpnManager.PacketsTransmitted += OnPacketsTransmitted;
                _eventsAttached = true;
            }
        }

        /// <summary>
        /// Returns a snapshot. Callers keep it in a local so that Initialize swapping the instance
        /// mid-operation cannot mix two catalogues.
        /// </summary>
        private VpnManager Manager
        {
            get
            {
                lock (_sync)
                {
                    return _vpnManager;
                }
            }
        }

        #endregion Set-up

        #region Catalogue

        /// <summary>
        /// Like every catalogue query here, answers with an empty list rather than an error while
        /// the SDK is not initialized.
        /// </summary>
        public Task<List<ProtocolModel>> GetProtocols()
        {
            return Task.Run(() =>
            {
                var manager = Manager;
                if (manager == null)
                {
                    return new List<ProtocolModel>();
                }
                return manager.Catalogue.Protocols.Select(p => new ProtocolModel { Name = p.Name, ProtocolSlug = p.Slug }).ToList();
            });
        }

        /// <summary>
        /// Each country's latency comes from pinging its cities, so the call can take as long as
        /// those pings.
        /// </summary>
        public Task<List<CountryModel>> GetCountriesWithPingByProtocol(string protocolSlug)
        {
            return Task.Run(() => GetCountries(protocolSlug));
        }

        /// <summary>
        /// Same result as the task version, but it runs the pings on the caller's thread.
        /// </summary>
        public List<CountryModel> GetAtomCountriesByProtocolSync(string protocol)
        {
            return GetCountries(protocol);
        }

        /// <summary>
        /// Passes string.Empty as the protocol; what CitiesFor returns for it is up to the SDK.
        /// </summary>
        public Task<List<CityModel>> GetCities()
        {
            return GetCitiesByProtocol(string.Empty);
        }

        public Task<List<CityModel>> GetCitiesByProtocol(string protocol)
        {
            return Task.Run(() => GetCityModels(protocol));
        }

        public List<CityModel> GetCitiesByProtocolSync(string protocol)
        {
            return GetCityModels(protocol);
        }

        /// <summary>
        /// Channels for the protocol chosen on the locations screen (AtomModel.protoselection).
        /// </summary>
        public Task<List<ChannelModel>> GetChannelsByProtocol()
        {
            // The protocol is read before Task.Run, so a selection made after the call does not
            // change this query.
            var protocol = AtomModel.protoselection;
            return Task.Run(() => GetChannelModels(protocol));
        }

        public Task<List<ChannelModel>> GetChannelsByProtocol(string protocolSlug)
        {
            return Task.Run(() => GetChannelModels(protocolSlug));
        }

        public List<ChannelModel> GetChannelsByProtocolSync(string protocol)
        {
            return GetChannelModels(protocol);
        }

        /// <summary>
        /// The server with the lowest ping for the protocol, as its country with that city; null
        /// when no server offers the protocol.
        /// </summary>
        public Task<LocationModel> GetFastestLocationByProtocol(string protocolSlug)
        {
            return Task.Run(() =>
            {
                var manager = Manager;
                // A null manager also ends in a null result, because city is then null.
                var city = manager?.FindFastest(protocolSlug);
                if (city == null)
                {
                    return null;
                }
                // The country's latency and features are built only from its cities that offer the
                // protocol, not from all of its cities.
                var country = ToCountryModel(manager, city.Country, manager.CitiesFor(protocolSlug).Where(c => c.Country == city.Country).ToList());
                return new LocationModel
                {
                    Name = country.Name,
                    CountrySlug = country.CountrySlug,
                    Flag = country.Flag,
                    Country = country,
                    City = ToCityModel(manager, city)
                };
            });
        }

        /// <summary>
        /// Ping of the dedicated IP's country (its fastest server); 0 when the country is unknown.
        /// </summary>
        public int GetPingForDedicatedIP()
        {
            // Runs synchronously and pings every city of the country.
            var manager = Manager;
            var country = DedicatedCountry(manager);
            if (country == null || country.Cities.Count == 0)
            {
                return 0;
            }
            // Lowest ping over every city of the country, with no protocol filter: cities at 40,
            // 25 and 90 ms give 25.
            return country.Cities.Min(c => manager.Ping(c));
        }

        /// <summary>
        /// The catalogue country of the dedicated IP in AtomModel, or null.
        /// </summary>
        private static Country DedicatedCountry(VpnManager manager)
        {
            // Any missing link in the dedicated IP details, an empty ISO code or no manager gives
            // null.
            var countryIso = AtomModel.dedicatedIP?.body?.dedicated_ip_detail?.country_iso;
            return string.IsNullOrEmpty(countryIso) ? null : manager?.Catalogue.FindCountry(countryIso);
        }

        /// <summary>
        /// Null means the paid plan and locks nothing. Any non-null list means the free plan: an
        /// empty list locks every country and city, and channels are locked whenever the list is
        /// non-null.
        /// </summary>
        public List<FreemiumCountriesModel> FreemiumCountries { get; set; }

        /// <summary>
        /// Locks the given lists as the free plan allows: a country outside the free list, and
        /// its cities, are locked, and so is every channel; nothing is locked on a paid plan.
        /// </summary>
        public void MarkFreemium(List<CountryModel> countries, List<CityModel> cities, List<ChannelModel> channels)
        {
            countries?.ForEach(country => MarkFreemium(country));
            // Cities are matched to their country by CountrySlug; a city whose country is not
            // found gets a null ISO code and is locked on the free plan unless an entry has a null
            // iso2.
            cities?.ForEach(city => city.IsLocked = IsLockedForFreemium(Manager?.Catalogue.FindCountry(city.CountrySlug)?.Iso));
            channels?.ForEach(channel => channel.IsLocked = FreemiumCountries != null);
        }

        private CountryModel MarkFreemium(CountryModel country)
        {
            // The first matching entry supplies the recommendation; on the paid plan, or for a
            // country not in the list, it is false.
            var freeCountry = FreemiumCountries?.FirstOrDefault(y => y.iso2 == country.ISOCode);
            country.IsLocked = IsLockedForFreemium(country.ISOCode);
            country.IsRecommendedForFreemium = freeCountry?.is_recommended ?? false;
            return country;
        }

        private bool IsLockedForFreemium(string countryIso)
        {
            // Read once, so the null check and the search use the same list even if the property
            // is replaced meanwhile.
            var freemiumCountries = FreemiumCountries;
            return freemiumCountries != null && !freemiumCountries.Any(y => y.iso2 == countryIso);
        }

        private List<CountryModel> GetCountries(string protocol)
        {
            var manager = Manager;
            if (manager == null)
            {
                return new List<CountryModel>();
            }
            // Cities are grouped by their Country object, each group becomes one country whose
            // latency is the lowest of its cities, and countries are ordered by ascending Rank.
            return manager.CitiesFor(protocol)
                .GroupBy(c => c.Country)
                .Select(g => ToCountryModel(manager, g.Key, g.ToList()))
                .OrderBy(c => c.Rank)
                .ToList();
        }

        private List<CityModel> GetCityModels(string protocol)
        {
            var manager = Manager;
            if (manager == null)
            {
                return new List<CityModel>();
            }
            // Every city is pinged while mapping.
            return manager.CitiesFor(protocol).Select(c => ToCityModel(manager, c)).ToList();
        }

        private List<ChannelModel> GetChannelModels(string protocol)
        {
            var manager = Manager;
            if (manager == null)
            {
                return new List<ChannelModel>();
            }
            // Materialized once so that the Contains check for each channel does not run CitiesFor
            // again. A channel is kept when any of its cities offers the protocol: served from A
            // and B with the protocol only in B, it is listed.
            var cities = manager.CitiesFor(protocol).ToList();
            return manager.Catalogue.Channels
                .Where(channel => manager.Catalogue.CitiesOf(channel).Any(cities.Contains))
                .Select(channel => new ChannelModel { Id = channel.Id.ToString(), Name = channel.Name, Title = channel.Title, ChannelUrl = channel.Url, IsLocked = FreemiumCountries != null })
                .ToList();
        }

        /// <summary>
        /// A country with the features and the lowest ping of the given cities.
        /// </summary>
        private CountryModel ToCountryModel(VpnManager manager, Country country, List<City> cities)
        {
            // Passing the new model through MarkFreemium sets IsLocked and
            // IsRecommendedForFreemium from the current FreemiumCountries.
            return MarkFreemium(new CountryModel
            {
                Name = country.Name,
                CountrySlug = country.Slug,
                ISOCode = country.Iso,
                Flag = FlagAssetPath + country.Flag,
                Rank = country.Rank,
                Latency = cities.Count == 0 ? 0 : cities.Min(c => manager.Ping(c)),
                IsP2P = cities.Any(c => c.P2P),
                IsTorServer = cities.Any(c => c.Tor),
                IsVirtual = cities.Any(c => c.Virtual),
                IsQrServer = cities.Any(c => c.QuantumResistant),
                IsObfuscatedServer = cities.Any(c => c.Obfuscated)
            });
        }

        private CityModel ToCityModel(VpnManager manager, City city)
        {
            // Locking follows the city's country ISO code, and latency is this city's own ping.
            return new CityModel
            {
                Name = city.Name,
                IsLocked = IsLockedForFreemium(city.Country.Iso),
                CountrySlug = city.Country.Slug,
                Latency = manager.Ping(city),
                IsP2P = city.P2P,
                IsTorServer = city.Tor,
                IsVirtual = city.Virtual,
                IsQrServer = city.QuantumResistant,
                IsObfuscatedServer = city.Obfuscated
            };
        }

        #endregion Catalogue

        #region Connection

        public Task ConnectCountry(string countrySlug, string protocol, bool useFallback, ConnectingFrom connectingFrom, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown, bool isFromReconnectOnLaunch, bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer)
        {
            // The lookup only supplies the display name and flag; the dial uses the slug, so an
            // unknown slug still dials with both left null.
            var country = Manager?.Catalogue.FindCountry(countrySlug);
            var context = new DialContext
            {
                Request = CreateRequest(protocol, useFallback, obfuscated, tor, quantumResistant, p2p, virtualServer),
                ConnectingFrom = connectingFrom,
                ConnectionType = ConnectingFrom.Country,
                CountryName = country?.Name,
                Flag = country == null ? null : FlagAssetPath + country.Flag,
                NasIdentifier = nasIdentifier,
                GotThumbsUp = gotThumbsUp,
                GotThumbsDown = gotThumbsDown,
                IsFromReconnectOnLaunch = isFromReconnectOnLaunch
            };
            // Set after CreateRequest, which covers only protocol and filters. A non-null
            // CountrySlug also makes OnConnected remember the country for a reconnect.
            context.Request.CountrySlug = countrySlug;
            return DialAsync(context);
        }

        public Task ConnectCity(string cityName, string protocol, bool useFallback)
        {
            // Dials with no NAS identifier, no feedback flags, not as a reconnect on launch, and
            // with no server filters.
            return ConnectCity(cityName, protocol, useFallback, null, false, false, false, null, null, null, null, null);
        }

        public Task ConnectCity(string cityName, string protocol, bool useFallback, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown, bool isFromReconnectOnLaunch, bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer)
        {
            // Unlike ConnectCountry, the source comes from AtomModel.connectingFrom, and the
            // display name falls back to the name asked for when the catalogue has no such city.
            var city = Manager?.Catalogue.FindCity(cityName);
            var context = new DialContext
            {
                Request = CreateRequest(protocol, useFallback, obfuscated, tor, quantumResistant, p2p, virtualServer),
                ConnectingFrom = AtomModel.connectingFrom,
                ConnectionType = ConnectingFrom.City,
                CountryName = city?.Country.Name,
                CityName = city?.Name ?? cityName,
                Flag = city == null ? null : FlagAssetPath + city.Country.Flag,
                NasIdentifier = nasIdentifier,
                GotThumbsUp = gotThumbsUp,
                GotThumbsDown = gotThumbsDown,
                IsFromReconnectOnLaunch = isFromReconnectOnLaunch
            };
            // A non-null CityName makes OnConnected remember the city for a reconnect.
            context.Request.CityName = cityName;
            return DialAsync(context);
        }

        /// <summary>
        /// Dials a streaming channel. AtomModel.connectingFrom becomes ChannelDialer, so the
        /// channel's page opens once connected; the screen's source goes into the analytics.
        /// </summary>
        public Task ConnectChannel(string channelName, string protocol, bool useFallback, ConnectingFrom connectingFrom)
        {
            // The context reports Channel as its source while RequestedFrom keeps the caller's,
            // which the analytics prefer.
            AtomModel.connectingFrom = ConnectingFrom.ChannelDialer;
            var context = new DialContext
            {
                Request = CreateRequest(protocol, useFallback, null, null, null, null, null),
                ConnectingFrom = ConnectingFrom.Channel,
                RequestedFrom = connectingFrom,
                ConnectionType = ConnectingFrom.ChannelDialer,
                ChannelName = channelName
            };
            context.Request.ChannelName = channelName;
            return DialAsync(context);
        }

        /// <summary>
        /// Dials the user's dedicated server by its host. The country comes from the dedicated
        /// IP details in AtomModel.
        /// </summary>
        public Task ConnectDedicatedIP(string host, string protocol)
        {
            AtomModel.connectingFrom = ConnectingFrom.Dedicated;
            // With no city or country on the request, OnConnected leaves both last-connected names
            // empty; the display country may still be replaced by the server's once connected.
            var country = DedicatedCountry(Manager);
            var context = new DialContext
            {
                Request = CreateRequest(protocol, false, null, null, null, null, null),
                ConnectingFrom = ConnectingFrom.Dedicated,
                ConnectionType = ConnectingFrom.Dedicated,
                CountryName = country?.Name,
                Flag = country == null ? null : FlagAssetPath + country.Flag
            };
            context.Request.Host = host;
            return DialAsync(context);
        }

        /// <summary>
        /// Lets the SDK dial its fastest server for the protocol. The location is reported once
        /// connected, and the session is remembered as a connection to that country.
        /// </summary>
        public void QuickConnect(string protocol, bool useFallback)
        {
            // No location is set on the request, so the SDK picks the server; CountryName and Flag
            // stay null until OnConnected fills them from the server.
            var context = new DialContext
            {
                Request = CreateRequest(protocol, useFallback, null, null, null, null, null),
                ConnectingFrom = AtomModel.connectingFrom,
                ConnectionType = ConnectingFrom.Country
            };
            // The caller receives no task; a faulted dial is only logged, through Forget.
            Forget(DialAsync(context));
        }

        /// <summary>
        /// Stops a dial in progress; an open tunnel stays up.
        /// </summary>
        public void Cancel()
        {
            Manager?.Cancel();
        }

        /// <summary>
        /// Closes the tunnel. When the user did not ask for it and the kill switch is on, the
        /// internet stays blocked.
        /// </summary>
        public void Disconnect(bool isUserInitiated)
        {
            Manager?.Disconnect(isUserInitiated);
        }

        /// <summary>
        /// Lets the internet through again after the kill switch blocked it.
        /// </summary>
        public void DisableIKS()
        {
            // Only forwards to the SDK; AtomModel's kill-switch setting is not changed.
            Manager?.ReleaseKillSwitch();
        }

        /// <summary>
        /// Same as ReconnectAfterUTB: both dial the last location again.
        /// </summary>
        public void RedialFromIKS()
        {
            Redial();
        }

        public void ReconnectAfterUTB()
        {
            Redial();
        }

        /// <summary>
        /// Dials the last location again; an open tunnel is closed first.
        /// </summary>
        private void Redial()
        {
            DialContext last;
            lock (_sync)
            {
                // _lastDial is whatever DialAsync stored most recently, including a redial or a
                // dial that failed for lack of an SDK.
                last = _lastDial;
            }
            if (last == null)
            {
                // Nothing happens when no dial has been made since start.
                return;
            }
            AtomModel.IsCancelled = false;
            // A fresh copy is dialed so the old context's WasConnected and request are not reused;
            // DialAsync then stores the copy as the new last dial.
            Forget(DialAsync(last.ForRedial()));
        }

        private static DialRequest CreateRequest(string protocol, bool useFallback, bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer)
        {
            AtomModel.isObfSupported = obfuscated == true;
            AtomModel.isQrSupported = quantumResistant == true;
            return new DialRequest
            {
                Protocol = protocol,
                UseFallback = useFallback,
                RequireObfuscated = obfuscated == true,
                RequireTor = tor == true,
                RequireQuantumResistant = quantumResistant == true,
                RequireP2P = p2p == true,
                RequireVirtual = virtualServer == true
            };
        }

        private async Task DialAsync(DialContext context)
        {
            // OnStateChanged reads this Tag to find the dial behind each SDK state change; setting
            // it here gives every attempt, redials included, its own context.
            context.Request.Tag = context;
            // Apps are kept outside the tunnel only while split tunnelling is on; otherwise, or
            // with no apps selected, the list is null.
            context.Request.AppsOutsideTunnel = AtomModel.IsSplitEnable ? AtomModel.SelectedAppsForSplit?.Select(app => app.Path).ToList() : null;
            VpnManager manager;
            lock (_sync)
            {
                // Stored before the null check, so a dial that fails because no SDK exists can be
                // redialed once Initialize has run.
                _lastDial = context;
                manager = _vpnManager;
            }
            if (manager == null)
            {
                // Without the SDK there is nothing to dial; the attempt ends as an error.
                OnStateChanged(new VpnStateChange { State = VpnState.Connecting, Request = context.Request });
                OnStateChanged(new VpnStateChange
                {
                    State = VpnState.Disconnected,
                    Request = context.Request,
                    Error = VpnError.NotInitialized,
                    ErrorMessage = "The VPN SDK is not initialized."
                });
                return;
            }
            // The kill-switch setting is taken from AtomModel at every dial.
            manager.KillSwitchEnabled = AtomModel.IsIksEnable;
            // The continuation does not return to the caller's context. An exception from
            // ConnectAsync faults the returned task, which Forget logs for fire-and-forget dials.
            await manager.ConnectAsync(context.Request).ConfigureAwait(false);
        }

        private static void Forget(Task task)
        {
            // Only faults are logged, as the AggregateException; success and cancellation are
            // ignored.
            task.ContinueWith(t => Log(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion Connection

        #region SDK events

        /// <summary>
        /// Turns an SDK state into AtomModel's state and a StatusModel for the screens.
        /// </summary>
        private void OnStateChanged(VpnStateChange change)
        {
            try
            {
                // A change whose request carries no DialContext gets a bare context with
                // AtomModel's source, so its status has empty location fields.
                var context = change.Request?.Tag as DialContext ?? new DialContext { ConnectingFrom = AtomModel.connectingFrom };
                // Any other SDK state is ignored.
                switch (change.State)
                {
                    case VpnState.Connecting:
                        AtomModel.IsConnected = false;
                        AtomModel.IsConnecting = true;
                        AtomModel.ShowCancelButton = true;
                        StatusChanged?.Invoke(CreateStatus(context, change, CurrentStatus.Connecting, Resources.ConnectionStatusConnecting));
                        break;

                    case VpnState.Connected:
                        OnConnected(context, change);
                        break;

                    case VpnState.Disconnected:
                        OnDisconnected(context, change);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Exceptions from this code or from the event handlers are logged and do not reach
                // the SDK's callback.
                Log(exception);
            }
        }

        private void OnConnected(DialContext context, VpnStateChange change)
        {
            // Marks the context so that the next Disconnected for it raises DisconnectedOccured.
            context.WasConnected = true;
            // Channel dials keep their channel name; every other dial takes the country of the
            // server actually reached.
            if (change.Server != null && context.ConnectionType != ConnectingFrom.ChannelDialer)
            {
                // A quick connect learns its country only now.
                context.CountryName = change.Server.Country.Name;
                context.Flag = FlagAssetPath + change.Server.Country.Flag;
            }

            AtomModel.IsConnecting = false;
            AtomModel.IsConnected = true;
            AtomModel.ShowCancelButton = false;
            AtomModel.ServerIP = change.Address;
            AtomModel.ServerAddress = change.Host;
            AtomModel.DialedProtocol = change.Protocol?.Name;
            AtomModel.DialedProtocolForConnectionDetails = change.Protocol?.Slug;
            AtomModel.IsObfuscatedServer = context.Request.RequireObfuscated && change.Server?.Obfuscated == true;
            AtomModel.IsQuantumResistantServer = change.Server?.QuantumResistant == true;
            // The channel name wins over the country.
            AtomModel.AfterConnectionLocation = context.ChannelName ?? context.CountryName;
            // A reconnect (after a protocol change) goes back to the city or country asked for;
            // with neither, to the fastest server again.
            AtomModel.LastConnectedCityName = context.Request.CityName != null ? context.CityName : string.Empty;
            AtomModel.LastConnectedCountryName = context.Request.CountrySlug != null ? context.CountryName : string.Empty;

            var status = CreateStatus(context, change, CurrentStatus.Connected, Resources.ConnectionStatusConnected);
            // Ip and ServeIP both get the tunnel address.
            status.Ip = change.Address;
            status.ServeIP = change.Address;
            StatusChanged?.Invoke(status);

            // The measurement uses whatever manager is current at this point.
            if (AtomModel.IsEnableNetworkAnalysis)
            {
                MeasureThroughTunnel(Manager);
            }
        }

        private void OnDisconnected(DialContext context, VpnStateChange change)
        {
            AtomModel.IsConnected = false;
            AtomModel.IsConnecting = false;
            AtomModel.ShowCancelButton = false;

            var status = CreateStatus(context, change, CurrentStatus.Disconnected, Resources.ConnectionStatusDisconnected);
            // An empty country clears the location panel.
            status.Country = string.Empty;
            status.City = string.Empty;
            status.Flag = string.Empty;
            status.Ip = string.Empty;
            // ErrorCode is the numeric error value as invariant text: an error whose value is 3
            // gives "3", and no error gives null.
            status.ErrorOccured = change.Error != VpnError.None;
            status.ErrorCode = status.ErrorOccured ? ((int)change.Error).ToString(CultureInfo.InvariantCulture) : null;
            // Only a blocked internet asks the user to resume it or to reconnect.
            status.IsIksEnable = change.InternetBlocked;
            StatusChanged?.Invoke(status);

            if (context.WasConnected)
            {
                // Cleared before raising, so a second Disconnected for the same context does not
                // add the location to the recent list twice.
                context.WasConnected = false;
                DisconnectedOccured?.Invoke(new AfterConnectionModel
                {
                    ConnectionType = context.ConnectionType,
                    CountryName = context.CountryName,
                    City = context.CityName,
                    Channel = context.ChannelName,
                    NasIdentifier = context.NasIdentifier,
                    GotThumbsUp = context.GotThumbsUp,
                    GotThumbsDown = context.GotThumbsDown
                });
            }
        }

        /// <summary>
        /// Reports the traffic of the tunnel in whole KB, MB or GB. AtomModel keeps the last
        /// figures shown.
        /// </summary>
        private void OnPacketsTransmitted(PacketCounters counters)
        {
            try
            {
                // Each direction gets its own unit, so 1.5 GB received and 800 MB sent are shown
                // as 1 GB and 800 MB.
                var status = new StatusModel
                {
                    CurrentStatus = CurrentStatus.Connected,
                    BytesRecieved = ToDisplayUnit(counters.BytesReceived, out var receivedUnit),
                    MeasureUnitRcv = receivedUnit,
                    BytesSent = ToDisplayUnit(counters.BytesSent, out var sentUnit),
                    MeasureUnitSent = sentUnit
                };
                // Stored as whole numbers in their own unit, without that unit.
                AtomModel.LastByteRecieved = status.BytesRecieved;
                AtomModel.LastByteSent = status.BytesSent;
                PacketTransmitOccured?.Invoke(status);
            }
            catch (Exception exception)
            {
                Log(exception);
            }
        }

        /// <summary>
        /// Channel dials show the channel name in the Country field; missing names and flags become
        /// empty strings, not null.
        /// </summary>
        private static StatusModel CreateStatus(DialContext context, VpnStateChange change, CurrentStatus currentStatus, string statusString)
        {
            return new StatusModel
            {
                CurrentStatus = currentStatus,
                StatusString = statusString,
                ConnectingFrom = context.ConnectingFrom,
                Country = context.ChannelName ?? context.CountryName ?? string.Empty,
                City = context.CityName ?? string.Empty,
                Flag = context.Flag ?? string.Empty,
                IsFromReconnectOnLaunch = context.IsFromReconnectOnLaunch,
                MixPanelPropertiesDictionary = CreateAnalyticsProperties(context, change)
            };
        }

        /// <summary>
        /// What the analytics need to know about the attempt.
        /// </summary>
        private static Dictionary<string, object> CreateAnalyticsProperties(DialContext context, VpnStateChange change)
        {
            // A bare context, from a change that carried no DialContext, has no request, so the
            // requested flags read as false.
            var request = context.Request ?? new DialRequest();
            var properties = new Dictionary<string, object>
            {
                { "location_type", context.ConnectionType.ToString() },
                { "location", context.ChannelName ?? context.CityName ?? context.CountryName ?? string.Empty },
                { "connecting_from", (context.RequestedFrom ?? context.ConnectingFrom).ToString() },
                { "protocol", change.Protocol?.Slug ?? request.Protocol ?? string.Empty },
                { "server", change.Host ?? string.Empty },
                { "iks_enabled", AtomModel.IsIksEnable },
                { "is_obfuscated_server_requested", request.RequireObfuscated },
                { "is_quantum_resistant_server_requested", request.RequireQuantumResistant }
            };
            // The error keys appear only for a failed attempt; error_code is the integer value of
            // VpnError.
            if (change.Error != VpnError.None)
            {
                properties.Add("error_code", (int)change.Error);
                properties.Add("error_message", change.ErrorMessage ?? string.Empty);
            }
            return properties;
        }

        /// <summary>
        /// Binary units, truncated to whole numbers: 1,572,864 bytes is 1.5 × 1,048,576, giving 1
        /// with "MB"; 5,000 bytes give 4 "KB"; anything below 1,024 bytes shows 0 KB.
        /// </summary>
        private static int ToDisplayUnit(long bytes, out string unit)
        {
            const double kilobyte = 1024;
            const double megabyte = kilobyte * 1024;
            const double gigabyte = megabyte * 1024;
            if (bytes >= gigabyte)
            {
                unit = "GB";
                return (int)(bytes / gigabyte);
            }
            if (bytes >= megabyte)
            {
                unit = "MB";
                return (int)(bytes / megabyte);
            }
            unit = "KB";
            return (int)(bytes / kilobyte);
        }

        #endregion SDK events

        #region Speed measurement

        /// <summary>
        /// Measures the user's speed without the VPN in the background. The result is the base
        /// speed (PreConnectionBaseSpeedOfUser, with its time) and is reported as
        /// anonymousPingAndJitter, then PreConnection ends the process.
        /// </summary>
        public void InitializePreConnectionUserBaseSpeedMeasurementProcess()
        {
            // The manager is captured on the caller's thread, and the flag is set before the task
            // starts so that it is already visible when this method returns.
            var manager = Manager;
            SpeedMeasurementModel.IsConnectionSpeedTestProcessStarted = true;
            Task.Run(() =>
            {
                SpeedReport report = null;
                string error = null;
                try
                {
                    if (manager == null)
                    {
                        error = "The VPN SDK is not initialized.";
                    }
                    else
                    {
                        // MeasureSpeed blocks a pool thread until it finishes.
                        report = manager.MeasureSpeed();
                    }
                }
                catch (Exception exception)
                {
                    Log(exception);
                    error = exception.Message;
                }

                if (report == null)
                {
                    // The flag is cleared here only when no report is produced.
                    SpeedMeasurementModel.IsConnectionSpeedTestProcessStarted = false;
                    SpeedMeasurementError?.Invoke(error, SpeedMeasurementType.PreConnection);
                    return;
                }
                // The base speed is the download figure in Mbps, timed in UTC.
                SpeedMeasurementModel.PreConnectionBaseSpeedOfUser = report.DownloadMbps;
                SpeedMeasurementModel.PreConnectionSpeedMeasurementTime = DateTime.UtcNow;
                var measurement = ToMeasurement(report);
                SpeedMeasurmentData?.Invoke(measurement, SpeedMeasurementType.anonymousPingAndJitter);
                SpeedMeasurmentData?.Invoke(measurement, SpeedMeasurementType.PreConnection);
            });
        }

        /// <summary>
        /// Measures through the tunnel after it came up: wholeSpeedTest carries the result and
        /// DuringConnection ends the process.
        /// </summary>
        private void MeasureThroughTunnel(VpnManager manager)
        {
            // Without a manager nothing is measured and no event is raised.
            if (manager == null)
            {
                return;
            }
            SpeedMeasurementModel.IsDuringConnectionSpeedTestProcessStarted = true;
            Task.Run(() =>
            {
                SpeedReport report = null;
                string error = null;
                try
                {
                    report = manager.MeasureSpeed();
                }
                catch (Exception exception)
                {
                    Log(exception);
                    error = exception.Message;
                }

                // A result is dropped when the same manager is no longer connected at the end, so
                // a measurement that outlived the tunnel is reported as an error.
                if (report == null || manager.State != VpnState.Connected)
                {
                    SpeedMeasurementModel.IsDuringConnectionSpeedTestProcessStarted = false;
                    SpeedMeasurementError?.Invoke(error ?? "The tunnel closed during the measurement.", SpeedMeasurementType.wholeSpeedTest);
                    return;
                }
                var measurement = ToMeasurement(report);
                SpeedMeasurmentData?.Invoke(measurement, SpeedMeasurementType.wholeSpeedTest);
                SpeedMeasurmentData?.Invoke(measurement, SpeedMeasurementType.DuringConnection);
            });
        }

        private static SpeedMeasurement ToMeasurement(SpeedReport report)
        {
            // Two decimals in the user's culture: 12.3 becomes "12.30", or "12,30" where the comma
            // is the decimal separator.
            return new SpeedMeasurement
            {
                DownloadSpeedMbs = report.DownloadMbps.ToString("0.00", CultureInfo.CurrentCulture),
                UploadSpeedMbs = report.UploadMbps.ToString("0.00", CultureInfo.CurrentCulture)
            };
        }

        #endregion Speed measurement

        private static void Log(Exception exception)
        {
            // Written to the configured trace listeners, with the stack trace that the exception's
            // ToString includes.
            Trace.TraceError("AtomService: " + exception);
        }

        /// <summary>
        /// One dial: the SDK request and what the screens and the recent locations are told
        /// about it.
        /// </summary>
        private class DialContext
        {
            /// <summary>
            /// The request's Tag points back to this context once DialAsync has run.
            /// </summary>
            public DialRequest Request { get; set; }

            /// <summary>
            /// The source reported in StatusModel.
            /// </summary>
            public ConnectingFrom ConnectingFrom { get; set; }

            /// <summary>
            /// The screen's source when it differs from ConnectingFrom (channels).
            /// </summary>
            public ConnectingFrom? RequestedFrom { get; set; }

            /// <summary>
            /// The kind of location, reported in AfterConnectionModel.
            /// </summary>
            public ConnectingFrom ConnectionType { get; set; }

            /// <summary>
            /// Starts from the catalogue; for every dial except a channel it is replaced by the
            /// server's country once connected.
            /// </summary>
            public string CountryName { get; set; }

            public string CityName { get; set; }

            public string ChannelName { get; set; }

            public string Flag { get; set; }

            public string NasIdentifier { get; set; }

            public bool GotThumbsUp { get; set; }

            public bool GotThumbsDown { get; set; }

            public bool IsFromReconnectOnLaunch { get; set; }

            /// <summary>
            /// True from Connected until the following Disconnected has been reported.
            /// </summary>
            public bool WasConnected { get; set; }

            /// <summary>
            /// The same dial as a new attempt.
            /// </summary>
            public DialContext ForRedial()
            {
                // Shallow copy: names, flags and the source are shared values. A redialed quick
                // connect therefore shows the country learned last time, while its request, still
                // with no location, lets the SDK choose the fastest server again.
                var copy = (DialContext)MemberwiseClone();
                var request = Request;
                // A new request, so the copy gets its own Tag and DialAsync recomputes the apps
                // outside the tunnel.
                copy.Request = new DialRequest
                {
                    Host = request.Host,
                    CityName = request.CityName,
                    CountrySlug = request.CountrySlug,
                    ChannelName = request.ChannelName,
                    Protocol = request.Protocol,
                    UseFallback = request.UseFallback,
                    RequireP2P = request.RequireP2P,
                    RequireTor = request.RequireTor,
                    RequireVirtual = request.RequireVirtual,
                    RequireQuantumResistant = request.RequireQuantumResistant,
                    RequireObfuscated = request.RequireObfuscated
                };
                copy.WasConnected = false;
                // A redial is a new attempt, never a reconnect on launch.
                copy.IsFromReconnectOnLaunch = false;
                return copy;
            }
        }
    }
}
