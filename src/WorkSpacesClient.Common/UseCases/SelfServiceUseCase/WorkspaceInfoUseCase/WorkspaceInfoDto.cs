/*
 * Carries, as settable properties, what the workspace info dialog shows: the user, registration
 * and workspace identity, the state with its StatusColor, address and protocol, session IDs, the
 * health check result and round-trip time, and the connection gateway type. Nothing here computes
 * or checks values; reference properties stay null and RoundTripTime zero until a producer sets
 * them.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase
{
    /// <summary>What the workspace info dialog shows about the current workspace and its connection.</summary>
    public class WorkspaceInfoDto
    {
        public string Username { get; set; }
        public string RegCode { get; set; }
        public string Region { get; set; }
        public string WorkspaceName { get; set; }
        public string WorkspaceId { get; set; }
        public string ComputeType { get; set; }
        public string Status { get; set; }
        public StatusColor StatusColor { get; set; }
        public string Ip { get; set; }
        public string ResourceType { get; set; }
        public Protocols protocol { get; set; }
        public string protocolInfo { get; set; }
        public string BellatiaTermsUrl { get; set; }
        public IEnumerable<string> SessionIds { get; set; }
        public HealthCheckResultType HealthCheckStatus { get; set; }
        public int RoundTripTime { get; set; }
        public string DcvConnectionGatewayType { get; set; }
    }
}
