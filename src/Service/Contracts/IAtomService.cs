/*
 * Declares the VPN contract in the program's Entity models and SpeedTest types: catalogue queries
 * return lists of models, while connection progress and speed results reach subscribers through
 * the six events, as the connect methods return no value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;

namespace PelvaTec.Service.Contracts
{
    /// <summary>
    /// The VPN connection: the SDK's catalogue as the program's models, dialing, the connection
    /// states as events, the kill switch and the speed measurements.
    /// </summary>
    public interface IAtomService
    {
        /// <summary>
        /// Raised with the new connection state; PacketTransmitOccured below carries the same
        /// StatusModel type.
        /// </summary>
        event System.Action<StatusModel> StatusChanged;
        event System.Action<InitializingStatusModel> InitializingStatusChanged;
        /// <summary>
        /// Carries an AfterConnectionModel instead of a StatusModel when the connection ends.
        /// </summary>
        event System.Action<AfterConnectionModel> DisconnectedOccured;
        event System.Action<StatusModel> PacketTransmitOccured;
        /// <summary>
        /// Results and failures both come tagged with their SpeedMeasurementType; a failure arrives
        /// as text only.
        /// </summary>
        event System.Action<SpeedMeasurement, SpeedMeasurementType> SpeedMeasurmentData;
        event System.Action<string, SpeedMeasurementType> SpeedMeasurementError;

        /// <summary>
        /// Asynchronous, unlike SetCredentials and RegisterEvents, so callers await it.
        /// </summary>
        Task Initialize(string secretKey, string vpnNamespace);
        void SetCredentials();
        void RegisterEvents();

        /// <summary>
        /// Each catalogue query has a Task form, and the country, city and channel queries by
        /// protocol also have a Sync form that returns the list directly.
        /// </summary>
        Task<List<ProtocolModel>> GetProtocols();
        Task<List<CountryModel>> GetCountriesWithPingByProtocol(string protocolSlug);
        List<CountryModel> GetAtomCountriesByProtocolSync(string protocol);
        Task<List<CityModel>> GetCities();
        Task<List<CityModel>> GetCitiesByProtocol(string protocol);
        List<CityModel> GetCitiesByProtocolSync(string protocol);
        /// <summary>
        /// This overload, without a protocol slug, is the only channel query that takes no
        /// argument.
        /// </summary>
        Task<List<ChannelModel>> GetChannelsByProtocol();
        Task<List<ChannelModel>> GetChannelsByProtocol(string protocolSlug);
        List<ChannelModel> GetChannelsByProtocolSync(string protocol);
        Task<LocationModel> GetFastestLocationByProtocol(string protocolSlug);
        int GetPingForDedicatedIP();

        /// <summary>
        /// The free plan's countries, null when the account is not on the free plan. Every
        /// country, city and channel handed out is locked as they allow.
        /// </summary>
        List<FreemiumCountriesModel> FreemiumCountries { get; set; }
        void MarkFreemium(List<CountryModel> countries, List<CityModel> cities, List<ChannelModel> channels);

        /// <summary>
        /// Each of the five bool? flags can also be passed as null, besides true or false.
        /// </summary>
        Task ConnectCountry(string countrySlug, string protocol, bool useFallback, ConnectingFrom connectingFrom, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown, bool isFromReconnectOnLaunch, bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer);
        Task ConnectCity(string cityName, string protocol, bool useFallback);
        Task ConnectCity(string cityName, string protocol, bool useFallback, string nasIdentifier, bool gotThumbsUp, bool gotThumbsDown, bool isFromReconnectOnLaunch, bool? obfuscated, bool? tor, bool? quantumResistant, bool? p2p, bool? virtualServer);
        Task ConnectChannel(string channelName, string protocol, bool useFallback, ConnectingFrom connectingFrom);
        Task ConnectDedicatedIP(string host, string protocol);
        void QuickConnect(string protocol, bool useFallback);
        void Cancel();
        void Disconnect(bool isUserInitiated);

        void DisableIKS();
        void RedialFromIKS();
        void ReconnectAfterUTB();

        void InitializePreConnectionUserBaseSpeedMeasurementProcess();
    }
}
