namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    /// <summary>A workspace as the broker describes it.</summary>
    public class WorkspaceResourceDto
    {
        public string ResourceId { get; set; }

        public WorkspaceState State { get; set; }
    }
}
