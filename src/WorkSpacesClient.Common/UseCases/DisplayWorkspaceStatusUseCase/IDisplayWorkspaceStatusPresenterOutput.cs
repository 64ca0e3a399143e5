/*
 * Display-status output: the base status output, plus confirmations for a successful rebuild or
 * compute type change.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase
{
    public interface IDisplayWorkspaceStatusPresenterOutput : IBaseWorkspaceStatusPresenterOutput
    {
        void ShowRebuildSuccess();
        void ShowChangeComputeTypeSuccess();
    }
}
