/*
 * Probes reachability with plain sockets: whether any adapter is up, how long a TCP connect takes,
 * and whether a one-byte UDP datagram gets any reply. Each probe owns its socket and its own
 * three-second timeout, so calls share no state. Socket errors and timeouts are logged and become
 * null or false; other exceptions reach the caller.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    /// <summary>Probes the network with plain sockets.</summary>
    public class NetworkProbeGateway : INetworkProbeGateway
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

        public bool IsNetworkAdapterUp()
        {
            return NetworkInterface.GetIsNetworkAvailable() &&
                   NetworkInterface.GetAllNetworkInterfaces().Any(nic => nic.OperationalStatus == OperationalStatus.Up);
        }

        public async Task<TimeSpan?> ConnectTcpAsync(string host, int port)
        {
            using var client = new TcpClient();
            using var cancellation = new CancellationTokenSource(Timeout);
            // Started before ConnectAsync, so the measured time includes resolving the host name
            // as well as the handshake.
            var watch = Stopwatch.StartNew();
            try
            {
                await client.ConnectAsync(host, port, cancellation.Token).ConfigureAwait(false);
                return watch.Elapsed;
            }
            catch (Exception e) when (e is SocketException || e is OperationCanceledException)
            {
                Log.Info($"TCP probe of {host}:{port} failed: {e.Message}");
                return null;
            }
        }

        public async Task<bool> ProbeUdpAsync(string host, int port)
        {
            using var client = new UdpClient();
            using var cancellation = new CancellationTokenSource(Timeout);
            try
            {
                // Connect only sets the default remote end point; its name lookup takes no token,
                // yet its time counts against the same three seconds as the send and receive.
                client.Connect(host, port);
                await client.SendAsync(new byte[] { 0 }, cancellation.Token).ConfigureAwait(false);
                await client.ReceiveAsync(cancellation.Token).ConfigureAwait(false);
                return true;
            }
            catch (Exception e) when (e is SocketException || e is OperationCanceledException)
            {
                Log.Info($"UDP probe of {host}:{port} failed: {e.Message}");
                return false;
            }
        }
    }
}
