/*
 * Prepare-workspace presenter input: the base status input plus a request to cancel the running
 * operation.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase
{
    public interface IPrepareWorkspacePresenterInput : IBaseWorkspaceStatusPresenterInput
    {
        void CancelOperation();
    }
}
