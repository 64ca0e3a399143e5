using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase
{
    public class SmartCardPinRouter : ISmartCardPinRouter
    {
        private readonly INavigationService _navigationService;

        public SmartCardPinRouter(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void NavigateToRegisterUseCase()
        {
            _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput, IRegistrationPresenterOutput>();
        }
    }
}
