/*
 * Display-status presenter input: the base workspace status input, with nothing added.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase
{
    public interface IDisplayWorkspaceStatusPresenterInput : IBaseWorkspaceStatusPresenterInput
    {
    }
}
