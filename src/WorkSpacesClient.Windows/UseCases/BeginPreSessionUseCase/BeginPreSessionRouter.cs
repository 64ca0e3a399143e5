/*
 * Routes the pre-session step to its next screen. The registration and error screens open through
 * the navigation service, which takes the view model, presenter and their input and output
 * interfaces as type arguments. The authentication step is instead handed to the authenticate
 * manager along with the offered methods and the startup configuration. The error route also
 * passes a setup callback so that the new presenter receives the error context.
 */
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using System.Collections.Generic;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase
{
    public class BeginPreSessionRouter : IBeginPreSessionRouter
    {
        private readonly INavigationService _navigationService;
        private readonly IAuthenticateManager _authManager;

        public BeginPreSessionRouter(INavigationService navigationService, IAuthenticateManager authManager)
        {
            _navigationService = navigationService;
            _authManager = authManager;
        }

        public void NavigateToRegisterUseCase()
        {
            _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput, IRegistrationPresenterOutput>();
        }

        public void NavigateToAuthenticationUseCase(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto)
        {
            // Unlike the other routes, this one never calls the navigation service; both arguments
            // go to the manager as they were received.
            _authManager.ProceedTo(methods, startUpConfigDto);
        }

        public void NavigateToErrorUseCase(ErrorContextDto context)
        {
            _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>
                (
                (vm, p) =>
                {
                    // Runs as part of the navigation call; only the presenter is used and the view
                    // model argument is ignored.
                    p.SetErrorContext(context);
                }
                );
        }
    }
}
