/*
 * Sends the app to its next screen or session on Windows. Registration and error pages go through
 * the navigation service, while starting a stream hands a resource to WindowsSessionFactory, which
 * builds the session. Highlander and DCV each have two entry points, one taking a prepared
 * resource and one taking a resource summary, matching the factory's overloads.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.HighlanderHomerunUseCase
{
    public class HighlanderHomerunRouter : IHighlanderHomerunRouter
    {
        private readonly INavigationService _navigationService;
        private readonly WindowsSessionFactory _windowsSessionFactory;

        public HighlanderHomerunRouter(INavigationService navigationService, WindowsSessionFactory windowsSessionFactory)
        {
            _navigationService = navigationService;
            _windowsSessionFactory = windowsSessionFactory;
        }

        public void NavigateToRegisterUseCase()
        {
            _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput, IRegistrationPresenterOutput>();
        }

        public void NavigateToHighlanderStreamingUseCase(PreparedHighlanderResource highlanderResource)
        {
            // Starting a session does not touch the navigation service; the factory call alone is
            // what acts here and in the three streaming methods below.
            _windowsSessionFactory.ConstructHighlanderSession(highlanderResource);
        }

        public void NavigateToHighlanderStreaming(HighlanderResourceSummary highlanderResourceSummary)
        {
            _windowsSessionFactory.ConstructHighlanderSession(highlanderResourceSummary);
        }

        public void NavigateToDcvStreamingUseCase(PreparedDcvResource dcvResource)
        {
            _windowsSessionFactory.ConstructDcvSession(dcvResource);
        }

        public void NavigateToDcvStreaming(DcvResourceSummary dcvResourceSummary)
        {
            _windowsSessionFactory.ConstructDcvSession(dcvResourceSummary);
        }

        public void NavigateToErrorUseCase(ErrorContextDto context)
        {
            // The error context reaches the presenter through the callback that NavigateTo invokes
            // with the new view model and presenter, rather than through a constructor argument.
            _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>(action: (vm, p) =>
            {
                p.SetErrorContext(context);
            });
        }
    }
}
