/*
 * Opens the credits viewer as a dialog for the about dialog's view model. It passes the dialog
 * service the credits view model, presenter and presenter interface types to wire together.
 */
using WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase.CreditViewerUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase;

internal class AboutWorkSpacesRouter
{
    private readonly DialogService _dialogService;

    public AboutWorkSpacesRouter(DialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public void NavigateToCreditViewerUseCase()
    {
        _dialogService.ShowDialog<CreditsViewerViewModel, CreditViewerPresenter, ICreditViewerPresenterInput,
            ICreditViewerPresenterOutput>(true);
    }
}
