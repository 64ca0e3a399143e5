/*
 * Error page presenter input: the base workspace status input, with nothing added.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    public interface IErrorPresenterInput : IBaseWorkspaceStatusPresenterInput
    {
    }
}
