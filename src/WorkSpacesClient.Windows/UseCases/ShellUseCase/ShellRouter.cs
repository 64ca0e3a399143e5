/*
 * Lets the shell send the user to the registration page by asking the navigation service for the
 * registration view model paired with the common registration presenter and its interfaces.
 */
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.ShellUseCase
{
    public class ShellRouter : IShellRouter
    {
        readonly INavigationService _navigationService;

        public ShellRouter(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The four type parameters alone identify the target page; nothing else is passed.
        /// </summary>
        public void NavigateToRegisterUseCase()
        {
            _navigationService.NavigateTo<RegistrationViewModel,WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationPresenter,WorkSpacesClient.Common.UseCases.RegistrationUseCase.IRegistrationPresenterInput,WorkSpacesClient.Common.UseCases.RegistrationUseCase.IRegistrationPresenterOutput>();
        }
    }
}
