namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    /// <summary>A workspace as the broker describes it.</summary>
    public class WorkspaceResourceDto
    {
        public string ResourceId { get; set; }

        public WorkspaceState State { get; set; }

        public Entity.ResourceType ResourceType { get; set; }

        /// <summary>The self-service actions the directory allows, named as the menu items (Reboot, Rebuild, ...).</summary>
        public List<string> SelfServicePermissions { get; set; } = new List<string>();
    }
}
