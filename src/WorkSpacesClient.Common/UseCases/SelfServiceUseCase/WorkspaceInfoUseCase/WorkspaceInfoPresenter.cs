/*
 * Builds the workspace info dialog's data in two steps. First it asks the resource action gateway
 * for the current session's workspace details and stops if that fails, with the message shown
 * without a retry. Otherwise it fills a WorkspaceInfoDto from those details and the session, and
 * shows it with the health check still in progress. Only for WSP workspaces does it then probe the
 * streaming host over TCP, grade the round trip, and show the same object again with the result.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    /// <summary>Gathers what is known about the current workspace and its connection for the info dialog.</summary>
    public class WorkspaceInfoPresenter : PresenterBase<IWorkspaceInfoPresenterOutput>, IWorkspaceInfoPresenterInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        private readonly IHealthCheckEndpointGateway _endpointGateway;
        private readonly INetworkProbeGateway _probeGateway;

        public WorkspaceInfoPresenter(ISessionManager sessionManager, IPerformResourceActionGateway gateway,
            IHealthCheckEndpointGateway endpointGateway, INetworkProbeGateway probeGateway)
        {
            _sessionManager = sessionManager;
            _gateway = gateway;
            _endpointGateway = endpointGateway;
            _probeGateway = probeGateway;
        }

        public override async Task BeginUseCase()
        {
            var session = _sessionManager.CurrentSession;
            WorkspaceDetailsDto workspace = null;
            // When TryAsync returns false the details were not obtained, so the method stops
            // before the initialiser below reads workspace.
            if (!await SelfService.TryAsync("Workspace info",
                    async () => workspace = await _gateway.DescribeWorkspaceDetailsAsync(session), message => Output?.ShowErrorWithoutRetry(message)))
            {
                return;
            }
            var endpoint = session.DcvConnectionEndpoint;
            var info = new WorkspaceInfoDto
            {
                Username = session.CachedUsername,
                RegCode = session.RegistrationCode?.Code,
                Region = session.RegistrationCode?.Region?.Name,
                WorkspaceName = workspace.WorkspaceName,
                WorkspaceId = workspace.ResourceId,
                ComputeType = workspace.ComputeType,
                Status = workspace.State.ToString(),
                StatusColor = workspace.State == WorkspaceState.AVAILABLE ? StatusColor.Success
                    : workspace.State.IsChanging() ? StatusColor.Neutral : StatusColor.Error,
                Ip = workspace.IpAddress,
                ResourceType = workspace.ResourceType.ToString(),
                protocol = workspace.Protocol,
                protocolInfo = endpoint == null ? string.Empty : $" ({endpoint.transport})",
                BellatiaTermsUrl = Region.IsAirGapped(session.RegistrationCode?.Region?.Name) ? null : AboutWorkspacePresenter.TermsAndConditionsUrl,
                SessionIds = workspace.SessionId == null ? Array.Empty<string>() : new[] { workspace.SessionId },
                HealthCheckStatus = HealthCheckResultType.InProgress,
                DcvConnectionGatewayType = endpoint?.gatewayType.ToString(),
            };
            // Shown now, before the network probe, so the dialog does not wait for it; non-WSP
            // workspaces keep HealthCheckStatus at InProgress.
            Output?.SetWorkspaceInfo(info);
            if (info.protocol != Protocols.WSP)
            {
                return;
            }

            var endpoints = _endpointGateway.GetHealthCheckEndpoints(info.Region);
            // With no streaming host the probe is skipped and elapsed stays null, which is graded
            // as Unavailable below.
            var elapsed = endpoints.StreamingHost == null ? null
                : await _probeGateway.ConnectTcpAsync(endpoints.StreamingHost, endpoints.StreamingTcpPort);
            // Rounded to whole milliseconds, e.g. 42.6 ms becomes 43; it is 0 when there is no
            // probe result.
            info.RoundTripTime = (int)Math.Round(elapsed?.TotalMilliseconds ?? 0);
            // Graded against the health check page's thresholds: below GoodRoundTripTimeMs is
            // Success, below UsableRoundTripTimeMs is Warning, and anything else is Failure.
            info.HealthCheckStatus = elapsed == null ? HealthCheckResultType.Unavailable
                : info.RoundTripTime < HealthCheckPresenter.GoodRoundTripTimeMs ? HealthCheckResultType.Success
                : info.RoundTripTime < HealthCheckPresenter.UsableRoundTripTimeMs ? HealthCheckResultType.Warning
                : HealthCheckResultType.Failure;
            // The same info object is sent again, now carrying the round trip and its grade.
            Output?.SetWorkspaceInfo(info);
        }
    }
}
