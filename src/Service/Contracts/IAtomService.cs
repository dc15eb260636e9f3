using System.Collections.Generic;
using System.Threading.Tasks;
using PelvaTec.Entity.Enums;
using PelvaTec.Entity.Models;
using PelvaTec.SpeedTest;
using PelvaTec.SpeedTest.Enums;

namespace PelvaTec.Service.Contracts
{
    public interface IAtomService
    {
        void Cancel();
        Task ConnectChannel(string p0, string p1, bool p2, ConnectingFrom p3);
        Task ConnectCity(string p0, string p1, bool p2);
        Task ConnectCity(string p0, string p1, bool p2, object p3, object p4, object p5, bool p6, bool? p7, object p8, bool? p9, bool? p10, object p11);
        Task ConnectCountry(string p0, string p1, bool p2, ConnectingFrom p3, object p4, object p5, object p6, bool p7, bool? p8, bool? p9, bool? p10, bool? p11, bool? p12);
        Task ConnectDedicatedIP(string p0, string p1);
        void DisableIKS();
        void Disconnect(bool p0);
        event System.Action<AfterConnectionModel> DisconnectedOccured;
        List<CountryModel> GetAtomCountriesByProtocolSync(string p0);
        Task<List<ChannelModel>> GetChannelsByProtocol(string protocolSlug);
        Task<List<ChannelModel>> GetChannelsByProtocol();
        List<ChannelModel> GetChannelsByProtocolSync(string p0);
        Task<List<CityModel>> GetCities();
        Task<List<CityModel>> GetCitiesByProtocol(string p0);
        List<CityModel> GetCitiesByProtocolSync(string p0);
        Task<List<CountryModel>> GetCountriesWithPingByProtocol(string protocolSlug);
        Task<LocationModel> GetFastestLocationByProtocol(string p0);
        object GetPingForDedicatedIP();
        Task<List<ProtocolModel>> GetProtocols();
        Task Initialize(string p0, string p1);
        void InitializePreConnectionUserBaseSpeedMeasurementProcess();
        event System.Action<InitializingStatusModel> InitializingStatusChanged;
        event System.Action<StatusModel> PacketTransmitOccured;
        void QuickConnect(string p0, bool p1);
        void ReconnectAfterUTB();
        void RedialFromIKS();
        void RegisterEvents();
        void SetCredentials();
        event System.Action<string,SpeedMeasurementType> SpeedMeasurementError;
        event System.Action<SpeedMeasurement,SpeedMeasurementType> SpeedMeasurmentData;
        event System.Action<StatusModel> StatusChanged;
    }
}
