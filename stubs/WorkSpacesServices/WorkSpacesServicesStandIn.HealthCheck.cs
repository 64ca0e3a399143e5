// Stand-in for the WorkSpaces cloud's published endpoints that the client's network health check probes: it names
// them from the seed and serves them on loopback while the program runs (a TCP accept, a UDP echo).
using System.Net;
using System.Net.Sockets;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IHealthCheckEndpointGateway
    {
        /// <summary>Loopback ports are the process's, so the first stand-in created opens them for all.</summary>
        private static int _endpointsServed;

        public HealthCheckEndpoints GetHealthCheckEndpoints(string regionName)
        {
            lock (_lock)
            {
                var region = State.RegionEndpoints.FirstOrDefault(r => string.Equals(r.Region, regionName, StringComparison.OrdinalIgnoreCase));
                return new HealthCheckEndpoints
                {
                    InternetHost = State.InternetCheckHost,
                    InternetPort = State.InternetCheckPort,
                    ServiceHost = region?.ServiceHost,
                    ServicePort = region?.ServicePort ?? 0,
                    StreamingHost = region?.StreamingHost,
                    StreamingTcpPort = region?.StreamingTcpPort ?? 0,
                    StreamingUdpPort = region?.StreamingUdpPort ?? 0
                };
            }
        }

        /// <summary>Accepts TCP connections on the seeded internet, service and streaming ports and echoes UDP datagrams on the streaming ones.</summary>
        private void ServeHealthCheckEndpoints()
        {
            if (Interlocked.Exchange(ref _endpointsServed, 1) == 1)
            {
                return;
            }
            var tcpPorts = State.RegionEndpoints.SelectMany(r => new[] { r.ServicePort, r.StreamingTcpPort }).Append(State.InternetCheckPort);
            foreach (var port in tcpPorts.Where(p => p > 0).Distinct())
            {
                Serve("TCP", port, () =>
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    return AcceptAsync(listener);
                });
            }
            foreach (var port in State.RegionEndpoints.Select(r => r.StreamingUdpPort).Where(p => p > 0).Distinct())
            {
                Serve("UDP", port, () => EchoAsync(new UdpClient(new IPEndPoint(IPAddress.Loopback, port))));
            }
        }

        private static void Serve(string protocol, int port, Func<Task> start)
        {
            try
            {
                _ = start();
                Log.Info("Services stand-in: serving {0} localhost:{1}", protocol, port);
            }
            catch (SocketException e)
            {
                Log.Warning("Services stand-in: cannot serve {0} localhost:{1}: {2}", protocol, port, e.Message);
            }
        }

        private static async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                try
                {
                    using var client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (SocketException e)
                {
                    Log.Debug("Services stand-in: accept failed: {0}", e.Message);
                }
            }
        }

        private static async Task EchoAsync(UdpClient udp)
        {
            while (true)
            {
                try
                {
                    var received = await udp.ReceiveAsync().ConfigureAwait(false);
                    await udp.SendAsync(received.Buffer, received.Buffer.Length, received.RemoteEndPoint).ConfigureAwait(false);
                }
                catch (SocketException e)
                {
                    // A probe that gave up before its echo makes the next receive report the refused send (on Windows).
                    Log.Debug("Services stand-in: echo failed: {0}", e.Message);
                }
            }
        }
    }
}
