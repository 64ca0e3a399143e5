using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.ComputeTypeService.ChangeWorkspaceComputeTypeService
{
    /// <summary>The compute types the signed-in user's workspace is offered (the current one selected), and the change to one.</summary>
    public interface IChangeWorkspaceComputeTypeService
    {
        Task<List<ComputeTypeOption>> GetComputeTypeOptionsAsync(Session session);

        Task ChangeComputeTypeAsync(Session session, string computeType);
    }
}
