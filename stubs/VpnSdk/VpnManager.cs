// Stand-in for the VPN SDK (a device and network service that can't be had here): the client
// that dials a location of the catalogue and reports the tunnel's states as events. The stand-in's
// servers all run on this machine, so a tunnel's address is the loopback address; a dedicated
// host is resolved as given. While connected it reports the machine's traffic since the tunnel
// came up, and its speed test times a transfer over loopback, capped by the server's capacity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace VpnSdk
{
    public enum VpnState
    {
        Disconnected,
        Connecting,
        Connected
    }

    /// <summary>
    /// Why a dial failed. The numbers are the error codes the SDK reports.
    /// </summary>
    public enum VpnError
    {
        None = 0,
        /// <summary>Dialing before the SDK was started.</summary>
        NotInitialized = 5030,
        CredentialsRefused = 5001,
        LocationNotFound = 5010,
        ProtocolNotSupported = 5011,
        NoServerWithFeatures = 5010,
        HostUnreachable = 5040
    }

    /// <summary>
    /// What to dial: one of host, city, country or channel, or none of them for the fastest
    /// server. A protocol that is empty or "automatic" lets the SDK choose.
    /// </summary>
    public class DialRequest
    {
        public string Host { get; set; }

        public string CityName { get; set; }

        public string CountrySlug { get; set; }

        public string ChannelName { get; set; }

        public string Protocol { get; set; }

        /// <summary>
        /// Lets the SDK take another protocol when the chosen server does not offer the requested one.
        /// </summary>
        public bool UseFallback { get; set; }

        public bool RequireP2P { get; set; }

        public bool RequireTor { get; set; }

        public bool RequireVirtual { get; set; }

        public bool RequireQuantumResistant { get; set; }

        public bool RequireObfuscated { get; set; }

        /// <summary>
        /// Split tunnelling: the programs (executable paths) whose traffic goes around the tunnel;
        /// null or empty sends everything through it.
        /// </summary>
        public List<string> AppsOutsideTunnel { get; set; }

        /// <summary>
        /// The caller's own data; handed back with every state change of this dial.
        /// </summary>
        public object Tag { get; set; }
    }

    public class VpnStateChange
    {
        public VpnState State { get; set; }

        public DialRequest Request { get; set; }

        /// <summary>
        /// The catalogue server; null for a dedicated host.
        /// </summary>
        public City Server { get; set; }

        public Protocol Protocol { get; set; }

        public string Host { get; set; }

        public string Address { get; set; }

        public VpnError Error { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The kill switch holds the internet blocked after this change.
        /// </summary>
        public bool InternetBlocked { get; set; }
    }

    public class PacketCounters
    {
        public long BytesReceived { get; set; }

        public long BytesSent { get; set; }
    }

    public class SpeedReport
    {
        public double DownloadMbps { get; set; }

        public double UploadMbps { get; set; }
    }

    public sealed class VpnManager : IDisposable
    {
        private const string AutomaticProtocol = "automatic";
        private const int SpeedTestBytes = 4 * 1024 * 1024;

        private readonly object sync = new object();
        private readonly object raising = new object();
        private readonly Queue<VpnStateChange> pending = new Queue<VpnStateChange>();
        private bool internetBlocked;
        private string username;
        private string password;
        private VpnState state = VpnState.Disconnected;
        private DialRequest current;
        private City currentServer;
        private Protocol currentProtocol;
        private string currentHost;
        private string currentAddress;
        private CancellationTokenSource dialCancellation;
        private Timer counterTimer;
        private long receivedAtStart;
        private long sentAtStart;

        /// <summary>
        /// Starts the SDK for an application. Both the secret key and the namespace are required.
        /// </summary>
        public VpnManager(string secretKey, string vpnNamespace, Catalogue catalogue)
        {
            if (string.IsNullOrWhiteSpace(secretKey))
            {
                throw new ArgumentException("A secret key is required.", nameof(secretKey));
            }
            if (string.IsNullOrWhiteSpace(vpnNamespace))
            {
                throw new ArgumentException("A VPN namespace is required.", nameof(vpnNamespace));
            }
            Catalogue = catalogue ?? throw new ArgumentNullException(nameof(catalogue));
        }

        public event Action<VpnStateChange> StateChanged;

        public event Action<PacketCounters> PacketsTransmitted;

        public Catalogue Catalogue { get; }

        public VpnState State
        {
            get
            {
                lock (sync)
                {
                    return state;
                }
            }
        }

        /// <summary>
        /// When on, a failed dial or a drop that the user did not ask for blocks the internet
        /// until the kill switch is released or a tunnel comes up.
        /// </summary>
        public bool KillSwitchEnabled { get; set; }

        /// <summary>
        /// The programs the open tunnel leaves outside (split tunnelling); null while no tunnel is up.
        /// </summary>
        public IReadOnlyList<string> AppsOutsideTunnel
        {
            get
            {
                lock (sync)
                {
                    return state == VpnState.Connected ? current?.AppsOutsideTunnel : null;
                }
            }
        }

        /// <summary>
        /// The VPN account the tunnels authenticate with.
        /// </summary>
        public void SetCredentials(string vpnUsername, string vpnPassword)
        {
            lock (sync)
            {
                username = vpnUsername;
                password = vpnPassword;
            }
        }

        private static bool IsAutomatic(string protocol)
        {
            return string.IsNullOrWhiteSpace(protocol) || string.Equals(protocol, AutomaticProtocol, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Round-trip time to a server in milliseconds.
        /// </summary>
        public int Ping(City city)
        {
            return city.LatencyMs;
        }

        /// <summary>
        /// The cities whose server offers a protocol; every city for automatic, none for an unknown protocol.
        /// </summary>
        public IEnumerable<City> CitiesFor(string protocol)
        {
            if (IsAutomatic(protocol))
            {
                return Catalogue.Cities;
            }
            var known = Catalogue.FindProtocol(protocol);
            return known == null ? Enumerable.Empty<City>() : Catalogue.Cities.Where(c => c.Supports(known));
        }

        /// <summary>
        /// The city with the lowest ping that offers a protocol, or null.
        /// </summary>
        public City FindFastest(string protocol)
        {
            return CitiesFor(protocol).OrderBy(Ping).FirstOrDefault();
        }

        /// <summary>
        /// Dials a location. States are raised in order: Connecting, then Connected with the
        /// tunnel's address, or Disconnected (with an error when the dial failed). An open tunnel is
        /// closed first. The task ends with the final state of this dial.
        /// </summary>
        public async Task<VpnStateChange> ConnectAsync(DialRequest request)
        {
            var cancellation = new CancellationTokenSource();
            lock (sync)
            {
                if (state != VpnState.Disconnected)
                {
                    EndSession(true);
                }
                dialCancellation = cancellation;
                current = request;
                state = VpnState.Connecting;
                Raise(new VpnStateChange { State = VpnState.Connecting, Request = request });
            }
            Flush();

            VpnStateChange result;
            try
            {
                result = await Task.Run(() => Resolve(request)).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // A lookup that throws (a name the resolver rejects) fails the dial.
                var error = string.IsNullOrWhiteSpace(request.Host) ? VpnError.LocationNotFound : VpnError.HostUnreachable;
                result = Failed(new VpnStateChange { Request = request }, error, exception.Message);
            }
            if (result.Error == VpnError.None)
            {
                try
                {
                    await Task.Delay(Math.Max(Catalogue.DialDelayMs, 0), cancellation.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                }
            }

            try
            {
                lock (sync)
                {
                    if (dialCancellation != cancellation)
                    {
                        // Cancelled or replaced; that path has queued Disconnected already.
                        return new VpnStateChange { State = VpnState.Disconnected, Request = request };
                    }
                    dialCancellation = null;
                    if (result.Error != VpnError.None)
                    {
                        state = VpnState.Disconnected;
                        current = null;
                        internetBlocked = KillSwitchEnabled;
                        result.InternetBlocked = internetBlocked;
                        Raise(result);
                        return result;
                    }

                    state = VpnState.Connected;
                    currentServer = result.Server;
                    currentProtocol = result.Protocol;
                    currentHost = result.Host;
                    currentAddress = result.Address;
                    internetBlocked = false;
                    ReadInterfaceTotals(out receivedAtStart, out sentAtStart);
                    var interval = Math.Max(Catalogue.CounterIntervalMs, 100);
                    counterTimer = new Timer(ReportCounters, null, interval, interval);
                    Raise(result);
                    return result;
                }
            }
            finally
            {
                Flush();
            }
        }

        /// <summary>
        /// Stops a dial in progress; it ends as Disconnected. An open tunnel stays up.
        /// </summary>
        public void Cancel()
        {
            lock (sync)
            {
                if (state == VpnState.Connecting)
                {
                    EndSession(true);
                }
            }
            Flush();
        }

        /// <summary>
        /// Closes the tunnel or stops the dial. Nothing happens while disconnected.
        /// </summary>
        public void Disconnect(bool userInitiated)
        {
            lock (sync)
            {
                if (state != VpnState.Disconnected)
                {
                    EndSession(userInitiated);
                }
            }
            Flush();
        }

        /// <summary>
        /// Lets the internet through again after the kill switch blocked it.
        /// </summary>
        public void ReleaseKillSwitch()
        {
            lock (sync)
            {
                internetBlocked = false;
            }
        }

        /// <summary>
        /// Times a download and an upload over loopback. Through a tunnel the result is capped by
        /// the server's capacity.
        /// </summary>
        public SpeedReport MeasureSpeed()
        {
            City server;
            lock (sync)
            {
                server = state == VpnState.Connected ? currentServer : null;
            }

            var report = new SpeedReport
            {
                DownloadMbps = Transfer(SpeedTestBytes, true),
                UploadMbps = Transfer(SpeedTestBytes, false)
            };
            if (server != null && server.CapacityMbps > 0)
            {
                report.DownloadMbps = Math.Min(report.DownloadMbps, server.CapacityMbps);
                report.UploadMbps = Math.Min(report.UploadMbps, server.CapacityMbps);
            }
            return report;
        }

        public void Dispose()
        {
            Disconnect(true);
        }

        private VpnStateChange Resolve(DialRequest request)
        {
            var change = new VpnStateChange { State = VpnState.Connected, Request = request };
            string user, secret;
            lock (sync)
            {
                user = username;
                secret = password;
            }
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(secret))
            {
                return Failed(change, VpnError.CredentialsRefused, "The VPN credentials were refused.");
            }

            Protocol protocol = null;
            if (!IsAutomatic(request.Protocol))
            {
                protocol = Catalogue.FindProtocol(request.Protocol);
                if (protocol == null)
                {
                    return Failed(change, VpnError.ProtocolNotSupported, "Unknown protocol " + request.Protocol + ".");
                }
            }

            if (!string.IsNullOrWhiteSpace(request.Host))
            {
                // A dedicated server is not in the catalogue; it is reached by its host.
                var address = ResolveHost(request.Host);
                if (address == null)
                {
                    return Failed(change, VpnError.HostUnreachable, "The host " + request.Host + " cannot be reached.");
                }
                change.Host = request.Host;
                change.Address = address.ToString();
                change.Protocol = protocol ?? Catalogue.Protocols.First();
                return change;
            }

            IEnumerable<City> candidates;
            if (!string.IsNullOrWhiteSpace(request.CityName))
            {
                var city = Catalogue.FindCity(request.CityName);
                candidates = city == null ? null : new[] { city };
            }
            else if (!string.IsNullOrWhiteSpace(request.CountrySlug))
            {
                candidates = Catalogue.FindCountry(request.CountrySlug)?.Cities;
            }
            else if (!string.IsNullOrWhiteSpace(request.ChannelName))
            {
                var channel = Catalogue.FindChannel(request.ChannelName);
                candidates = channel == null ? null : Catalogue.CitiesOf(channel);
            }
            else
            {
                candidates = Catalogue.Cities;
            }
            if (candidates == null || !candidates.Any())
            {
                return Failed(change, VpnError.LocationNotFound, "The location is not in the catalogue.");
            }

            var servers = candidates
                .Where(c => (!request.RequireP2P || c.P2P) && (!request.RequireTor || c.Tor) && (!request.RequireVirtual || c.Virtual)
                            && (!request.RequireQuantumResistant || c.QuantumResistant) && (!request.RequireObfuscated || c.Obfuscated))
                .OrderBy(Ping)
                .ToList();
            if (servers.Count == 0)
            {
                return Failed(change, VpnError.NoServerWithFeatures, "No server of the location offers the requested features.");
            }

            if (protocol == null)
            {
                change.Server = servers.First();
                change.Protocol = Catalogue.Protocols.First(p => change.Server.Supports(p));
            }
            else if (servers.Any(s => s.Supports(protocol)))
            {
                change.Server = servers.First(s => s.Supports(protocol));
                change.Protocol = protocol;
            }
            else if (request.UseFallback)
            {
                change.Server = servers.First();
                change.Protocol = Catalogue.Protocols.First(p => change.Server.Supports(p));
            }
            else
            {
                return Failed(change, VpnError.ProtocolNotSupported, "No server of the location offers " + protocol.Name + ".");
            }

            change.Host = change.Server.Host;
            change.Address = IPAddress.Loopback.ToString();
            return change;
        }

        private static VpnStateChange Failed(VpnStateChange change, VpnError error, string message)
        {
            change.State = VpnState.Disconnected;
            change.Server = null;
            change.Error = error;
            change.ErrorMessage = message;
            return change;
        }

        private static IPAddress ResolveHost(string host)
        {
            if (IPAddress.TryParse(host, out var address))
            {
                return address;
            }
            try
            {
                var addresses = Dns.GetHostAddresses(host);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// Ends the dial or tunnel and queues Disconnected. Called under the lock.
        /// </summary>
        private void EndSession(bool userInitiated)
        {
            // A pending dial is cancelled on a timer thread, so it resumes outside the lock,
            // finds it is no longer current and raises nothing.
            dialCancellation?.CancelAfter(0);
            dialCancellation = null;
            counterTimer?.Dispose();
            counterTimer = null;
            state = VpnState.Disconnected;
            internetBlocked = !userInitiated && KillSwitchEnabled;
            var change = new VpnStateChange
            {
                State = VpnState.Disconnected,
                Request = current,
                Server = currentServer,
                Protocol = currentProtocol,
                Host = currentHost,
                Address = currentAddress,
                InternetBlocked = internetBlocked
            };
            current = null;
            currentServer = null;
            currentProtocol = null;
            currentHost = null;
            currentAddress = null;
            Raise(change);
        }

        /// <summary>
        /// Queues a change; called under the lock. Flush raises it once the lock is left, as the
        /// handlers may wait for a thread that is waiting for the lock.
        /// </summary>
        private void Raise(VpnStateChange change)
        {
            pending.Enqueue(change);
        }

        /// <summary>
        /// Raises the queued changes in order, one thread at a time. A thread that finds another
        /// raising leaves its changes to that thread, which looks again before it stops.
        /// </summary>
        private void Flush()
        {
            while (Monitor.TryEnter(raising))
            {
                try
                {
                    while (true)
                    {
                        VpnStateChange change;
                        lock (sync)
                        {
                            if (pending.Count == 0)
                            {
                                break;
                            }
                            change = pending.Dequeue();
                        }
                        StateChanged?.Invoke(change);
                    }
                }
                finally
                {
                    Monitor.Exit(raising);
                }
                lock (sync)
                {
                    if (pending.Count == 0)
                    {
                        return;
                    }
                }
            }
        }

        private void ReportCounters(object state)
        {
            PacketCounters counters;
            lock (sync)
            {
                if (counterTimer == null)
                {
                    return;
                }
                ReadInterfaceTotals(out var received, out var sent);
                counters = new PacketCounters
                {
                    BytesReceived = Math.Max(received - receivedAtStart, 0),
                    BytesSent = Math.Max(sent - sentAtStart, 0)
                };
            }
            PacketsTransmitted?.Invoke(counters);
        }

        /// <summary>
        /// Bytes received and sent by all network interfaces of the machine.
        /// </summary>
        private static void ReadInterfaceTotals(out long received, out long sent)
        {
            received = 0;
            sent = 0;
            NetworkInterface[] interfaces;
            try
            {
                interfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                return;
            }
            foreach (var networkInterface in interfaces)
            {
                try
                {
                    var statistics = networkInterface.GetIPv4Statistics();
                    received += statistics.BytesReceived;
                    sent += statistics.BytesSent;
                }
                catch (Exception)
                {
                    // An interface without statistics adds nothing.
                }
            }
        }

        /// <summary>
        /// Sends a payload over a loopback connection and returns the rate in Mbit/s.
        /// </summary>
        private static double Transfer(int bytes, bool download)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var accept = listener.AcceptTcpClientAsync();
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var server = accept.Result)
                    {
                        var sender = download ? server.GetStream() : client.GetStream();
                        var receiver = download ? client.GetStream() : server.GetStream();
                        var watch = System.Diagnostics.Stopwatch.StartNew();
                        var writer = Task.Run(() =>
                        {
                            var block = new byte[64 * 1024];
                            for (var left = bytes; left > 0; left -= block.Length)
                            {
                                sender.Write(block, 0, Math.Min(block.Length, left));
                            }
                        });
                        var buffer = new byte[64 * 1024];
                        long received = 0;
                        while (received < bytes)
                        {
                            var read = receiver.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                            {
                                break;
                            }
                            received += read;
                        }
                        writer.Wait();
                        watch.Stop();
                        return received * 8 / Math.Max(watch.Elapsed.TotalSeconds, 1e-6) / 1000000;
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
