/*
 * Routes out of startup through the injected INavigationService. It goes to registration with no
 * data, to the pre-session flow with the startup configuration set on its presenter, or to the
 * homerun flow with the given file passed to its presenter's Initialise.
 */
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.StartupUseCase
{
    public class StartupRouter : IStartupRouter
    {
        private readonly INavigationService _navigationService;

        public StartupRouter(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToRegisterUseCase()
        {
            _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput, IRegistrationPresenterOutput>();
        }

        public void NavigateToBeginPresessionUseCase(bool newSession, StartUpConfigDto startUpConfigDto)
        {
            // The callback ignores the view model and hands the configuration over as a property
            // assignment on the presenter rather than through an initialise call.
            _navigationService.NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter, IBeginPreSessionPresenterInput, IBeginPreSessionPresenterOutput>(
                (vm, p) =>
                {
                    p.StartUpConfigDto = startUpConfigDto;
                });
        }

        public void NavigateToHomerunUseCase(string homerunFile)
        {
            // The file string is handed on exactly as received; nothing here checks or reads it.
            _navigationService.NavigateTo<HomerunViewModel, HighlanderHomerunPresenter, IHighlanderHomerunPresenterInput, IHighlanderHomerunPresenterOutput>(
                (vm, p) => p.Initialise(homerunFile));
        }
    }
}
