using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>The workspace as the broker describes it to the self-service dialogs.</summary>
    public class WorkspaceDetailsDto : WorkspaceResourceDto
    {
        public string WorkspaceName { get; set; }
        public string ComputeType { get; set; }
        public RunningMode RunningMode { get; set; }
        public int RootVolumeSizeGib { get; set; }
        public int UserVolumeSizeGib { get; set; }

        /// <summary>The drive ("C" root, "D" user) the broker lets grow next, or null when both are at their maximum.</summary>
        public string NextVolumeDrive { get; set; }
        public int NextVolumeSizeGib { get; set; }
        public string IpAddress { get; set; }
        public Protocols Protocol { get; set; }
        public string SessionId { get; set; }
    }
}
