/*
 * Adds no members to the base workspace status input contract.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    public interface ISessionEndedPresenterInput : IBaseWorkspaceStatusPresenterInput
    {
    }
}
