using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    public enum ResourceAction
    {
        REBOOT,
        REBUILD,
        TERMINATE
    }

    /// <summary>
    /// The broker's self-service calls on the signed-in user's workspace. A refused call throws a
    /// <see cref="Infrastructure.ExceptionHandler.WorkspacesClientException"/> (SelfServiceActionRefused when the
    /// workspace's state or permissions do not allow it).
    /// </summary>
    public interface IPerformResourceActionGateway
    {
        /// <summary>Throws WorkspaceNotFound when the user has no workspace.</summary>
        Task<WorkspaceDetailsDto> DescribeWorkspaceDetailsAsync(Session session);

        Task PerformResourceActionAsync(Session session, ResourceAction action);

        Task ModifyRunningModeAsync(Session session, RunningMode runningMode);

        Task IncreaseVolumeSizeAsync(Session session, string drive, int newSizeGib);
    }
}
