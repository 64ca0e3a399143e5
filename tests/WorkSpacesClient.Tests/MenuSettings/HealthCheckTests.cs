/*
 * Runs HealthCheckPresenter against the services object seeded from a file beside the test
 * binaries, using real network probes. It records every status list the presenter reports. Each
 * run checks that the first list marks all seven checks InProgress, then examines the last list. A
 * port that should fail is swapped for a loopback port that was bound and released. Expected
 * results branch on whether a network adapter was up when the test instance was built.
 */
using System.Net;
using System.Net.Sockets;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesServices;
using Xunit;
using static WorkSpacesClient.Common.UseCases.HealthCheckUseCase.HealthCheckResultType;

namespace WorkSpacesClient.Tests.MenuSettings
{
    /// <summary>
    /// xUnit builds a fresh instance for every test and calls Dispose afterwards, so device,
    /// services and state are never shared.
    /// </summary>
    public class HealthCheckTests : IDisposable
    {
        private sealed class Output : IHealthCheckPresenterOutput
        {
            /// <summary>
            /// Holds one entry per SetStatuses call, in order, so a test can read both the first
            /// and the final report.
            /// </summary>
            public List<List<HealthCheckResultType>> Statuses { get; } = new List<List<HealthCheckResultType>>();
            public string RoundTripTime { get; set; }
            public string DcvConnectionGatewayType { get; set; }
            public string Region;
            public bool IsStreaming;
            public ProxySettings Proxy;

            public Task InitializeAsync(ProxySettings proxySettings)
            {
                Proxy = proxySettings;
                return Task.CompletedTask;
            }

            public void SetStatuses(List<HealthCheckResultType> statuses) => Statuses.Add(statuses);
            public void SetRegion(string localizedRegion) => Region = localizedRegion;
            public void SetMessagingAssets(string messagingDescription, string cssEndpoint) { }
            public void SetIsStreaming(bool isStreaming) => IsStreaming = isStreaming;
            public void SetIsAuthenticated(bool isAuthenticated) { }
            public void ShowErrorWithoutRetry(string localizedMessage) { }
            public void ShowErrorWithRetry(string localizedMessage) { }
        }

        private readonly TestDevice _device = new TestDevice();
        private readonly WorkSpacesServicesStandIn _services =
            new WorkSpacesServicesStandIn(Path.Combine(AppContext.BaseDirectory, WorkSpacesServicesStandIn.SeedFileName));
        private readonly StateManager _stateManager = new StateManager();
        /// <summary>
        /// Evaluated once per test instance; when it is false, every expectation switches to the
        /// network-down pattern.
        /// </summary>
        private readonly bool _networkUp = new NetworkProbeGateway().IsNetworkAdapterUp();

        public void Dispose()
        {
            _device.Dispose();
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port. Stopping the listener right away leaves that port
        /// with nothing listening, so connections to it are refused.
        /// </summary>
        private static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task<Output> Run(string region)
        {
            // A null region means no current session. Otherwise the region reaches the presenter
            // through the session's registration code.
            var sessions = new SessionManager
            {
                CurrentSession = region == null ? null : new Session { RegistrationCode = new RegistrationCode { Region = new Region(region) } }
            };
            var presenter = new HealthCheckPresenter(Settings.For(_device), sessions, _stateManager, _services, new NetworkProbeGateway());
            var output = new Output();
            presenter.SetInput(output);
            await presenter.BeginUseCase();
            Assert.Equal(Enumerable.Repeat(InProgress, 7), output.Statuses.First());
            return output;
        }

        /// <summary>The stand-in serves the seeded localhost ports; a port to be found closed moves to one nothing serves.</summary>
        private void PointRegionAt(string region, bool tcpOpen, bool udpOpen)
        {
            // First throws if the seed has no endpoints for the region, which fails the test
            // early.
            var endpoints = _services.State.RegionEndpoints.First(r => r.Region == region);
            endpoints.StreamingTcpPort = tcpOpen ? endpoints.StreamingTcpPort : ClosedPort();
            endpoints.StreamingUdpPort = udpOpen ? endpoints.StreamingUdpPort : ClosedPort();
        }

        /// <summary>
        /// Each row gives the TCP and UDP open flags and the expected fourth and fifth statuses.
        /// With both ports closed, both report Failure rather than Blocked.
        /// </summary>
        [Theory]
        [InlineData(true, true, Success, Success)]
        [InlineData(false, true, TcpBlocked, Success)]
        [InlineData(true, false, Success, UdpBlocked)]
        [InlineData(false, false, Failure, Failure)]
        public async Task ChecksTheEndpointAndStreamingPortsTheRegionPointsAt(bool tcpOpen, bool udpOpen,
            HealthCheckResultType tcp, HealthCheckResultType udp)
        {
            PointRegionAt("wspdx", tcpOpen, udpOpen);
            var output = await Run("wspdx");
            var last = output.Statuses.Last();

            Assert.Equal("US West (Oregon)", output.Region);
            Assert.Equal(ProxyType.System, output.Proxy.ProxyType);
            // With no adapter up, the first and last checks fail and the five in between are
            // Unavailable.
            if (!_networkUp)
            {
                Assert.Equal(new[] { Failure, Unavailable, Unavailable, Unavailable, Unavailable, Unavailable, Failure }, last);
                return;
            }
            Assert.Equal(new[] { Success, Success, Success, tcp, udp }, last.Take(5));
            // The round trip is measured only through an open port; how long it takes depends on the machine, and a slow one fails it.
            Assert.Equal(tcpOpen, last[5] != Unavailable);
            // Traced: both open with a Success round trip gives Success. Both closed, or a Failure
            // round trip, gives Failure. Anything else, such as TCP open, UDP closed and a Success
            // round trip, gives Warning.
            Assert.Equal(tcpOpen && udpOpen && last[5] == Success ? Success : !tcpOpen && !udpOpen || last[5] == Failure ? Failure : Warning, last[6]);
            // RoundTripTime parses as a whole number only when a round trip was measured, which
            // needs the TCP port open.
            Assert.Equal(tcpOpen, int.TryParse(output.RoundTripTime, out _));
        }

        [Fact]
        public async Task WithoutARegionOnlyTheNetworkAndInternetAreChecked()
        {
            var last = (await Run(null)).Statuses.Last();
            Assert.Equal(_networkUp ? new[] { Success, Success } : new[] { Failure, Unavailable }, last.Take(2));
            // Checks three to six are Unavailable without a region. The final status is left
            // unchecked.
            Assert.Equal(Enumerable.Repeat(Unavailable, 4), last.Skip(2).Take(4));
        }

        [Fact]
        public async Task InSessionOnlyTheRoundTripTimeIsMeasured()
        {
            PointRegionAt("wsdub", true, true);
            // The state is set before Run, so the presenter sees a session in progress when the
            // use case begins.
            _stateManager.UpdateAppState(WorkspaceAppState.InSession, true);
            var output = await Run("wsdub");
            var last = output.Statuses.Last();

            Assert.True(output.IsStreaming);
            // In session, the first five checks are skipped. The last status is Failure when the
            // round trip failed and Warning otherwise, so it is never Success.
            Assert.Equal(Enumerable.Repeat(Unavailable, 5), last.Take(5));
            Assert.NotEqual(Unavailable, last[5]);
            Assert.Equal(last[5] == Failure ? Failure : Warning, last[6]);
            Assert.NotNull(output.RoundTripTime);
        }
    }
}
