// Stand-in for the VPN SDK (a device and network service that can't be had here): its location
// catalogue of protocols, countries, cities (one server each) and streaming channels, read from
// VpnSdk/catalogue.json next to the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace VpnSdk
{
    /// <summary>
    /// A tunnel protocol. The catalogue order is the order automatic selection tries them in.
    /// </summary>
    public class Protocol
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }
    }

    /// <summary>
    /// A city and the server the SDK dials there.
    /// </summary>
    public class City
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("host")]
        public string Host { get; set; }

        /// <summary>
        /// Round-trip time to the server; the SDK reports it as the ping.
        /// </summary>
        [JsonProperty("latencyMs")]
        public int LatencyMs { get; set; }

        /// <summary>
        /// Throughput limit of the server; speed tests through it never exceed it.
        /// </summary>
        [JsonProperty("capacityMbps")]
        public double CapacityMbps { get; set; }

        [JsonProperty("protocols")]
        public List<string> Protocols { get; set; } = new List<string>();

        [JsonProperty("p2p")]
        public bool P2P { get; set; }

        [JsonProperty("tor")]
        public bool Tor { get; set; }

        [JsonProperty("virtual")]
        public bool Virtual { get; set; }

        [JsonProperty("quantumResistant")]
        public bool QuantumResistant { get; set; }

        [JsonProperty("obfuscated")]
        public bool Obfuscated { get; set; }

        [JsonIgnore]
        public Country Country { get; internal set; }

        public bool Supports(Protocol protocol)
        {
            return protocol != null && Protocols.Any(p => string.Equals(p, protocol.Slug, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Country
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("slug")]
        public string Slug { get; set; }

        [JsonProperty("iso")]
        public string Iso { get; set; }

        /// <summary>
        /// File name of the country's flag image.
        /// </summary>
        [JsonProperty("flag")]
        public string Flag { get; set; }

        /// <summary>
        /// Popularity rank, 1 first.
        /// </summary>
        [JsonProperty("rank")]
        public int Rank { get; set; }

        [JsonProperty("cities")]
        public List<City> Cities { get; set; } = new List<City>();
    }

    /// <summary>
    /// A streaming channel, served by the servers of its country.
    /// </summary>
    public class Channel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("country")]
        public string CountrySlug { get; set; }
    }

    public class Catalogue
    {
        /// <summary>
        /// Time a dial takes before the tunnel is up.
        /// </summary>
        [JsonProperty("dialDelayMs")]
        public int DialDelayMs { get; set; }

        /// <summary>
        /// Interval of the packet counter reports while connected.
        /// </summary>
        [JsonProperty("counterIntervalMs")]
        public int CounterIntervalMs { get; set; } = 1000;

        [JsonProperty("protocols")]
        public List<Protocol> Protocols { get; set; } = new List<Protocol>();

        [JsonProperty("countries")]
        public List<Country> Countries { get; set; } = new List<Country>();

        [JsonProperty("channels")]
        public List<Channel> Channels { get; set; } = new List<Channel>();

        /// <summary>
        /// VpnSdk/catalogue.json in the directory the assembly that holds the SDK was loaded from
        /// (its code base, which stays put when the assembly is shadow-copied).
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                var assembly = typeof(Catalogue).Assembly;
                var location = Uri.TryCreate(assembly.CodeBase, UriKind.Absolute, out var codeBase) && codeBase.IsFile
                    ? codeBase.LocalPath
                    : assembly.Location;
                return Path.Combine(Path.GetDirectoryName(location), "VpnSdk", "catalogue.json");
            }
        }

        public IEnumerable<City> Cities
        {
            get { return Countries.SelectMany(c => c.Cities); }
        }

        /// <summary>
        /// Reads a catalogue file. A missing or empty file throws.
        /// </summary>
        public static Catalogue Load(string path)
        {
            var catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path));
            if (catalogue == null || catalogue.Protocols.Count == 0 || catalogue.Countries.Count == 0)
            {
                throw new InvalidDataException("The VPN catalogue " + path + " holds no protocols or countries.");
            }
            foreach (var country in catalogue.Countries)
            {
                foreach (var city in country.Cities)
                {
                    city.Country = country;
                }
            }
            return catalogue;
        }

        /// <summary>
        /// Finds a protocol by slug or name, ignoring case.
        /// </summary>
        public Protocol FindProtocol(string nameOrSlug)
        {
            return Protocols.FirstOrDefault(p => string.Equals(p.Slug, nameOrSlug, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(p.Name, nameOrSlug, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finds a country by slug, ISO code or name, ignoring case.
        /// </summary>
        public Country FindCountry(string key)
        {
            return Countries.FirstOrDefault(c => string.Equals(c.Slug, key, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(c.Iso, key, StringComparison.OrdinalIgnoreCase)
                                              || string.Equals(c.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        public City FindCity(string name)
        {
            return Cities.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Channel FindChannel(string name)
        {
            return Channels.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cities that serve a channel.
        /// </summary>
        public IEnumerable<City> CitiesOf(Channel channel)
        {
            var country = FindCountry(channel.CountrySlug);
            return country == null ? Enumerable.Empty<City>() : country.Cities;
        }
    }
}
