/*
 * Routes add-in errors to the UI by opening the shared error dialog through the dialog service,
 * with the error code, title and message passed on to its presenter.
 */
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.AddInsUseCase;

public class AddInRouter : IAddInRouter
{
    private readonly DialogService _dialogService;
    public AddInRouter(DialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public void ShowError(ErrorCode errorCode, string localizedErrorTitle, string localizedErrorMessage)
    {
            // The callback gets the created view model and presenter, and gives the presenter a
            // context built from the already localized title and message; the first argument is
            // passed as false.
            _dialogService.ShowDialog<ErrorDialogViewModel, ErrorDialogPresenter, IErrorDialogPresenterInput, IErrorDialogPresenterOutput>(
            false,
            (vm, presenter) => presenter.SetErrorContext(new ErrorDialogContext(errorCode, localizedErrorTitle, localizedErrorMessage))
        );
    }
}
