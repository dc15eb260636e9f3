/*
 * Defines the location filter values, each with several alias names that share one value and one
 * Description text. Because aliases share a value, turning a value back into a name may give any
 * of its aliases, so every alias repeats its base member's description and a description lookup
 * yields the same text whichever name comes back.
 */
using System.ComponentModel;

namespace PelvaTec.Entity.Models
{
    /// <summary>
    /// Entries of AtomModel.locationFilters. Each group of aliases is one filter; the description
    /// is the text sent to analytics.
    /// </summary>
    public enum LocationFilter
    {
        // No type filter: all locations (AllServers adds _None; ResetFilters reads AllLocations).
        [Description("all")] None,
        /// <summary>
        /// An alias takes the base member's value, so None, _None and AllLocations are all 0 and
        /// compare equal.
        /// </summary>
        [Description("all")] _None = None,
        [Description("all")] AllLocations = None,
        /// <summary>
        /// Qr has no initializer and follows AllLocations (0), so it is 1; likewise Obf is 2, P2p
        /// 3, Tor 4 and Virtual 5.
        /// </summary>
        [Description("quantum_resistant")] Qr,
        [Description("quantum_resistant")] _QRServer = Qr,
        [Description("quantum_resistant")] QRFilter = Qr,
        [Description("quantum_resistant")] QUANTUM = Qr,
        [Description("quantum_resistant")] QuantumServers = Qr,
        [Description("obfuscated")] Obf,
        [Description("obfuscated")] _ObfuscatedServer = Obf,
        [Description("obfuscated")] OBFUSCATED = Obf,
        [Description("obfuscated")] ObfuscatedServers = Obf,
        [Description("obfuscated")] ObfuscationFilter = Obf,
        [Description("p2p")] P2p,
        [Description("p2p")] _P2PServer = P2p,
        [Description("p2p")] P2P = P2p,
        [Description("p2p")] P2PFilter = P2p,
        [Description("p2p")] P2PServers = P2p,
        [Description("tor")] Tor,
        [Description("tor")] _TORServer = Tor,
        [Description("tor")] TOR = Tor,
        [Description("tor")] TorFilter = Tor,
        [Description("tor")] TorServers = Tor,
        [Description("virtual")] Virtual,
        [Description("virtual")] _VirtualServer = Virtual,
        [Description("virtual")] VIRTUAL = Virtual,
        [Description("virtual")] VirtualFilter = Virtual,
        [Description("virtual")] VirutalServers = Virtual,
        /// <summary>
        /// Favourites has no aliases; it follows VirutalServers (5), so it is 6.
        /// </summary>
        [Description("favourites")] Favourites
    }
}
