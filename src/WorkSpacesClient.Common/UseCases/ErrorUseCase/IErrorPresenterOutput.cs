/*
 * Error page presenter output: the base workspace status output, plus a setter for the error's UI
 * context.
 */
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;

namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    public interface IErrorPresenterOutput : IBaseWorkspaceStatusPresenterOutput
    {
        void SetErrorContext(ErrorUiContextDTO context);
    }
}
