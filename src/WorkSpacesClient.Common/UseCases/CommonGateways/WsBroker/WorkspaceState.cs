namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    /// <summary>The state of a workspace; the names are the broker's.</summary>
    public enum WorkspaceState
    {
        PENDING,
        AVAILABLE,
        IMPAIRED,
        UNHEALTHY,
        REBOOTING,
        STARTING,
        REBUILDING,
        RESTORING,
        MAINTENANCE,
        ADMIN_MAINTENANCE,
        TERMINATING,
        TERMINATED,
        SUSPENDED,
        UPDATING,
        STOPPING,
        STOPPED,
        ERROR
    }
}
