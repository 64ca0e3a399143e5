using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker
{
    /// <summary>
    /// The broker's calls that find, start and connect the signed-in user's workspace. A refused call throws a
    /// <see cref="Infrastructure.ExceptionHandler.WorkspacesClientException"/> with the reason's error code.
    /// </summary>
    public interface IWsBrokerResourceGateway
    {
        /// <summary>The session user's workspace, or null when the directory has none for the user.</summary>
        Task<WorkspaceResourceDto> DescribeResourceAsync(Session session);

        Task StartResourceAsync(Session session, string resourceId);

        Task<BrokerAllocateResourceResponseDto> AllocateResourceAsync(Session session, string resourceId);

        Task<PreparedResource> ProvisionPcoipSessionAsync(Session session, PcoipAllocatedResource resource);
    }
}
