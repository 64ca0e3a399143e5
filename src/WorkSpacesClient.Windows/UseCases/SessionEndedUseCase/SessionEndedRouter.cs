/*
 * Routes the user out of the session-ended screen. Reconnecting hands control to the
 * authentication manager's reauthentication flow, while login and registration change the current
 * page through the navigation service, using the matching view model and presenter types.
 */
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.SessionEndedUseCase
{
    public class SessionEndedRouter : ISessionEndedRouter
    {
        readonly INavigationService _navigationService;
        readonly IAuthenticateManager _authManager;

        public SessionEndedRouter(INavigationService navigationService, IAuthenticateManager authManager)
        {
            _navigationService = navigationService;
            _authManager = authManager;
        }

        /// <summary>
        /// This does not use the navigation service; it only asks the authentication manager to
        /// begin reauthentication.
        /// </summary>
        public void NavigateToReconnect()
        {
            _authManager.BeginReauthenticate();
        }

        /// <summary>
        /// Shows the pre-session page, identified by the Windows view model paired with the common
        /// presenter and its input and output interfaces.
        /// </summary>
        public void NavigateToLogin()
        {
            _navigationService.NavigateTo<BeginPreSessionViewModel, WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase.BeginPreSessionPresenter, WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterInput,WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterOutput>();
        }

        public void NavigateToRegistration()
        {
            // Same pattern as NavigateToLogin, but targeting the registration view model and
            // presenter.
            _navigationService.NavigateTo<RegistrationViewModel, WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationPresenter, WorkSpacesClient.Common.UseCases.RegistrationUseCase.IRegistrationPresenterInput, WorkSpacesClient.Common.UseCases.RegistrationUseCase.IRegistrationPresenterOutput>();
        }
    }
}
