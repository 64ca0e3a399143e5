/*
 * The error dialog's view, which receives the context to display.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.ErrorDialogUseCase
{
    public interface IErrorDialogPresenterOutput : IPresenterOutputBase
    {
        void SetErrorContext(ErrorDialogContext context);
    }
}
