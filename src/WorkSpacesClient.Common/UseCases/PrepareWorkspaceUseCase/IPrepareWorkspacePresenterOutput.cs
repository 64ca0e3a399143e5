/*
 * Prepare-workspace presenter output: the base workspace status output, with nothing added.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase
{
    public interface IPrepareWorkspacePresenterOutput : IBaseWorkspaceStatusPresenterOutput
    {
    }
}
