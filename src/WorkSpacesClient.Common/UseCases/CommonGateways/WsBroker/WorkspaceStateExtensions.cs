namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    public static class WorkspaceStateExtensions
    {
        /// <summary>Whether the workspace is on its way to another state, so a client waits for it.</summary>
        public static bool IsChanging(this WorkspaceState state) =>
            state is WorkspaceState.PENDING or WorkspaceState.STARTING or WorkspaceState.REBOOTING
                or WorkspaceState.REBUILDING or WorkspaceState.RESTORING or WorkspaceState.UPDATING or WorkspaceState.STOPPING;
    }
}
