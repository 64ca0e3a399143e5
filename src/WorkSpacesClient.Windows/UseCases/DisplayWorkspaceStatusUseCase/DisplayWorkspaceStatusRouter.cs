/*
 * Maps each onward step from the workspace status screen to a screen change through the navigation
 * service. For each target it names a Windows view model together with the shared presenter and
 * that presenter's input and output interfaces. The router keeps no state beyond the injected
 * service, so every method is a single call, and the caller decides which destination to use. Only
 * the error route carries data, and it hands that data on to the new presenter.
 */
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;

namespace WorkSpacesClient.Windows.UseCases.DisplayWorkspaceStatusUseCase
{
    public class DisplayWorkspaceStatusRouter : IDisplayWorkspaceStatusRouter
    {
        private readonly INavigationService _navigationService;

        public DisplayWorkspaceStatusRouter(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToBeginPreSessionUseCase()
        {
            // The four type arguments name the view model, the presenter class and the presenter's
            // input and output interfaces for the begin pre-session screen.
            _navigationService.NavigateTo<BeginPreSessionViewModel, Common.UseCases.BeginPreSessionUseCase.BeginPreSessionPresenter,
                Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterInput,
                Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterOutput>();
        }

        public void NavigateToPrepareWorkspaceUseCase()
        {
            _navigationService.NavigateTo<PrepareWorkspaceViewModel, Common.UseCases.PrepareWorkspaceUseCase.PrepareWorkspacePresenter,
                Common.UseCases.PrepareWorkspaceUseCase.IPrepareWorkspacePresenterInput,
                Common.UseCases.PrepareWorkspaceUseCase.IPrepareWorkspacePresenterOutput>();
        }

        public void NavigateToReconnectUseCase()
        {
            // Despite the reconnect name, the target is the reauthenticate view model and
            // presenter.
            _navigationService.NavigateTo<Authenticate.Reauthenticate.ReauthenticateViewModel, Common.UseCases.Authenticate.Reauthenticate.ReauthenticatePresenter,
                Common.UseCases.Authenticate.Reauthenticate.IReauthenticatePresenterInput,
                Common.UseCases.Authenticate.Reauthenticate.IReauthenticatePresenterOutput>();
        }

        public void NavigateToRegistrationUseCase()
        {
            _navigationService.NavigateTo<RegistrationUseCase.RegistrationViewModel, Common.UseCases.RegistrationUseCase.RegistrationPresenter,
                Common.UseCases.RegistrationUseCase.IRegistrationPresenterInput,
                Common.UseCases.RegistrationUseCase.IRegistrationPresenterOutput>();
        }

        public void NavigateToErrorUseCase(ErrorContextDto context)
        {
            // The callback receives the new view model and presenter and passes the captured
            // context to the presenter, so the error presenter gets exactly the context this
            // caller supplied.
            _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>(
                (vm, p) => { p.SetErrorContext(context); });
        }
    }
}
