/*
 * Adds no members to the base workspace status output contract.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.SessionProvisionUseCase
{
    public interface ISessionProvisionPresenterOutput : IBaseWorkspaceStatusPresenterOutput
    {
    }
}
