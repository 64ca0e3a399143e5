/*
 * Sends the registration flow on to the pre-session screen. The constructor supplies the
 * navigation service and a session factory. Navigation asks the service for the pre-session view
 * model and presenter pair, and a setup callback hands the caller's startup configuration to that
 * presenter.
 */
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Windows.UI;
using System.Windows;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.Helpers;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.UseCases.RegistrationUseCase
{
    public class RegistrationRouter : IRegistrationRouter
    {
        private readonly INavigationService _navigationService;
        private readonly WindowsSessionFactory _sessionFactory;

        public RegistrationRouter(INavigationService navigationService, WindowsSessionFactory sessionFactory)
        {
            _navigationService = navigationService;
            _sessionFactory = sessionFactory;
        }

        public void NavigateToBeginPresessionUseCase(bool newSession, StartUpConfigDto startUpConfigDto)
        {
            // The four type arguments pick the pre-session view model, its presenter, and the
            // presenter's input and output interfaces. The callback receives the view model and
            // presenter that were created.
            _navigationService.NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter, IBeginPreSessionPresenterInput, IBeginPreSessionPresenterOutput>(
                (vm, p) =>
                {
                    // Only the presenter is configured here; the view model argument is left as
                    // the navigation service built it.
                    p.StartUpConfigDto = startUpConfigDto;
                });
        }
    }
}
