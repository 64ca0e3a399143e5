/*
 * Runs the network health check for its dialog. BeginUseCase fills in the dialog's region,
 * streaming, sign-in and proxy details, then RunChecksAsync probes, in order, the network adapter,
 * the internet, the WorkSpaces service, the streaming TCP and UDP ports, and the round-trip time,
 * all through INetworkProbeGateway. The results live in one list indexed by the Check enum; it
 * starts all InProgress, and Report pushes a copy to the dialog after each stage so the dialog
 * updates step by step. A failed or unknown precondition marks the remaining checks Unavailable
 * and jumps to Finish, which derives the overall General status and logs the list. While a session
 * streams, only the round-trip time is measured.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    /// <summary>Checks the network adapter, the internet, the WorkSpaces endpoint, the streaming ports and the round-trip time.</summary>
    public class HealthCheckPresenter : PresenterBase<IHealthCheckPresenterOutput>, IHealthCheckPresenterInput
    {
        /// <summary>
        /// An average round-trip time under this many milliseconds rates Success; see
        /// MeasureRoundTripTimeAsync.
        /// </summary>
        public const int GoodRoundTripTimeMs = 100;
        /// <summary>
        /// Averages from 100 ms up to under 250 ms rate FailureInAGA; 250 ms and above rate
        /// Failure.
        /// </summary>
        public const int UsableRoundTripTimeMs = 250;
        /// <summary>
        /// The number of TCP connects to the streaming port that are averaged into one round-trip
        /// time.
        /// </summary>
        private const int RoundTripSamples = 3;

        /// <summary>
        /// Each value is the index of its status in the list. The order matters, because SetAll
        /// walks ranges of it and Finish treats every status before General as a check.
        /// </summary>
        private enum Check
        {
            Network, Internet, WorkSpaces, Tcp, Udp, RoundTripTime, General
        }

        private readonly ISettingsInteractor _settingsInteractor;
        private readonly ISessionManager _sessionManager;
        private readonly IStateManager _stateManager;
        private readonly IHealthCheckEndpointGateway _endpointGateway;
        private readonly INetworkProbeGateway _probeGateway;

        public HealthCheckPresenter(ISettingsInteractor settingsInteractor, ISessionManager sessionManager,
            IStateManager stateManager, IHealthCheckEndpointGateway endpointGateway, INetworkProbeGateway probeGateway)
        {
            _settingsInteractor = settingsInteractor;
            _sessionManager = sessionManager;
            _stateManager = stateManager;
            _endpointGateway = endpointGateway;
            _probeGateway = probeGateway;
        }

        public override async Task BeginUseCase()
        {
            // Reads Output once so the later calls use the same dialog even if Output changes;
            // with no dialog, nothing runs.
            var output = Output;
            if (output == null)
            {
                return;
            }

            var session = _sessionManager.CurrentSession;
            var regionName = session?.RegistrationCode?.Region?.Name;
            // Whether a session is streaming decides which checks RunChecksAsync performs.
            var isStreaming = _stateManager.WorkspaceAppStates[WorkspaceAppState.InSession];
            var proxySettings = _settingsInteractor.GetProxySettings();

            output.SetRegion(Region.GetFriendlyName(regionName));
            output.SetIsStreaming(isStreaming);
            output.SetIsAuthenticated(session != null);
            output.DcvConnectionGatewayType = session?.DcvConnectionEndpoint?.gatewayType.ToString();
            await output.InitializeAsync(proxySettings).ConfigureAwait(true);

            // One InProgress entry per Check value. General is last, so its index plus one gives
            // the count: seven.
            var statuses = Enumerable.Repeat(HealthCheckResultType.InProgress, (int)Check.General + 1).ToList();
            Report(statuses);
            // The endpoints are looked up by the region name, which is null when there is no
            // session or registration.
            await RunChecksAsync(statuses, _endpointGateway.GetHealthCheckEndpoints(regionName), isStreaming, proxySettings)
                .ConfigureAwait(false);
        }

        private async Task RunChecksAsync(List<HealthCheckResultType> statuses, HealthCheckEndpoints endpoints,
            bool isStreaming, ProxySettings proxySettings)
        {
            if (isStreaming)
            {
                // While streaming, Network through Udp (indices 0 to 4) are marked Unavailable,
                // and only the round-trip time is measured.
                SetAll(statuses, Check.Network, Check.Udp, HealthCheckResultType.Unavailable);
            }
            else
            {
                statuses[(int)Check.Network] = ToResult(_probeGateway.IsNetworkAdapterUp());
                // With no network adapter up, every later check up to RoundTripTime is Unavailable
                // and the run ends here.
                if (statuses[(int)Check.Network] == HealthCheckResultType.Failure)
                {
                    SetAll(statuses, Check.Internet, Check.RoundTripTime, HealthCheckResultType.Unavailable);
                    Finish(statuses);
                    return;
                }
                Report(statuses);

                // The custom proxy is probed in place of the internet host only when its port
                // parses as an int. For example, port "8080" probes the proxy address on 8080,
                // while an empty or non-numeric port falls back to the internet endpoint. A System
                // proxy is never probed.
                var useProxy = proxySettings?.ProxyType == ProxyType.Custom && int.TryParse(proxySettings.ProxyPort, out _);
                var internetHost = useProxy ? proxySettings.ProxyAddress : endpoints.InternetHost;
                // A null host marks Internet Unavailable; otherwise a null connect time means
                // Failure.
                statuses[(int)Check.Internet] = internetHost == null ? HealthCheckResultType.Unavailable : ToResult(
                    await _probeGateway.ConnectTcpAsync(internetHost,
                        useProxy ? int.Parse(proxySettings.ProxyPort) : endpoints.InternetPort).ConfigureAwait(false) != null);
                Report(statuses);

                // With no service host, the WorkSpaces, Tcp, Udp and round-trip checks are all
                // Unavailable, though the Internet result already stands.
                if (endpoints.ServiceHost == null)
                {
                    SetAll(statuses, Check.WorkSpaces, Check.RoundTripTime, HealthCheckResultType.Unavailable);
                    Finish(statuses);
                    return;
                }

                statuses[(int)Check.WorkSpaces] = ToResult(
                    await _probeGateway.ConnectTcpAsync(endpoints.ServiceHost, endpoints.ServicePort).ConfigureAwait(false) != null);
                Report(statuses);

                // Both streaming ports are probed before either status is set, because each result
                // qualifies the other.
                var tcpOpen = await _probeGateway.ConnectTcpAsync(endpoints.StreamingHost, endpoints.StreamingTcpPort).ConfigureAwait(false) != null;
                var udpOpen = await _probeGateway.ProbeUdpAsync(endpoints.StreamingHost, endpoints.StreamingUdpPort).ConfigureAwait(false);
                // When only one transport gets through, the other is reported as blocked rather
                // than failed. For example, a failed TCP connect with an answered UDP probe gives
                // Tcp TcpBlocked and Udp Success; if both fail, both are Failure.
                statuses[(int)Check.Tcp] = tcpOpen ? HealthCheckResultType.Success : udpOpen ? HealthCheckResultType.TcpBlocked : HealthCheckResultType.Failure;
                statuses[(int)Check.Udp] = udpOpen ? HealthCheckResultType.Success : tcpOpen ? HealthCheckResultType.UdpBlocked : HealthCheckResultType.Failure;
                Report(statuses);
            }

            // Reached both while streaming and after all the non-streaming checks have run.
            statuses[(int)Check.RoundTripTime] = await MeasureRoundTripTimeAsync(endpoints).ConfigureAwait(false);
            Finish(statuses);
        }

        private async Task<HealthCheckResultType> MeasureRoundTripTimeAsync(HealthCheckEndpoints endpoints)
        {
            // With no streaming host, the result is Unavailable and no probe is made.
            if (endpoints.StreamingHost == null)
            {
                return HealthCheckResultType.Unavailable;
            }

            var samples = new List<double>();
            // Failed connects are dropped, so the average covers only the connects that got
            // through; if all three fail, the result is Unavailable.
            for (var i = 0; i < RoundTripSamples; i++)
            {
                var elapsed = await _probeGateway.ConnectTcpAsync(endpoints.StreamingHost, endpoints.StreamingTcpPort).ConfigureAwait(false);
                if (elapsed != null)
                {
                    samples.Add(elapsed.Value.TotalMilliseconds);
                }
            }

            if (samples.Count == 0)
            {
                return HealthCheckResultType.Unavailable;
            }

            // Example: connects of 90, 110 and 130 ms average 110. The dialog shows "110", and the
            // result is FailureInAGA, since 110 is not under 100 but is under 250.
            var roundTripTime = (int)Math.Round(samples.Average());
            var output = Output;
            if (output != null)
            {
                output.RoundTripTime = roundTripTime.ToString();
            }
            return roundTripTime < GoodRoundTripTimeMs ? HealthCheckResultType.Success
                : roundTripTime < UsableRoundTripTimeMs ? HealthCheckResultType.FailureInAGA
                : HealthCheckResultType.Failure;
        }

        private void Finish(List<HealthCheckResultType> statuses)
        {
            var checks = statuses.Take((int)Check.General).ToList();
            // General is Success only when every check before it succeeded, and Failure when any
            // check failed. Otherwise it is Warning, e.g. for a streaming run whose five
            // Unavailable checks come before a successful round-trip time.
            statuses[(int)Check.General] = checks.All(status => status == HealthCheckResultType.Success) ? HealthCheckResultType.Success
                : checks.Contains(HealthCheckResultType.Failure) ? HealthCheckResultType.Failure
                : HealthCheckResultType.Warning;
            Log.Info("Health check: " + string.Join(", ", statuses));
            Report(statuses);
        }

        private void Report(List<HealthCheckResultType> statuses)
        {
            // Hands the dialog a copy, so later changes to the shared list do not alter what the
            // dialog has already received.
            Output?.SetStatuses(new List<HealthCheckResultType>(statuses));
        }

        private static void SetAll(List<HealthCheckResultType> statuses, Check first, Check last, HealthCheckResultType status)
        {
            // The range is inclusive and follows enum order; e.g. Internet to RoundTripTime sets
            // indices 1 to 5.
            for (var check = first; check <= last; check++)
            {
                statuses[(int)check] = status;
            }
        }

        private static HealthCheckResultType ToResult(bool success) =>
            success ? HealthCheckResultType.Success : HealthCheckResultType.Failure;
    }
}
