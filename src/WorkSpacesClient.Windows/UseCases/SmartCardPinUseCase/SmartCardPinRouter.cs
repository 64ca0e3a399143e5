/*
 * Sends navigation requests to the injected INavigationService, each naming a view model, a
 * presenter and that presenter's input and output interfaces. Registration needs no data. The
 * PCoIP session provisioning and error screens get theirs through a callback handed to NavigateTo,
 * which passes the allocated resource or the error context to the new presenter.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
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

        public void NavigateToPcoipSessionProvisionUseCase(PcoipAllocatedResource pcoipAllocatedResource)
        {
            // The view model type is taken from the PcoipSessionProvisionUseCase namespace by
            // qualification; the callback ignores the view and only initialises the presenter with
            // the resource.
            _navigationService.NavigateTo<PcoipSessionProvisionUseCase.SessionProvisionViewModel, SessionProvisionPresenter,
                ISessionProvisionPresenterInput, ISessionProvisionPresenterOutput>((view, presenter) => presenter.Initialise(pcoipAllocatedResource));
        }

        public void NavigateToErrorUseCase(ErrorContextDto context)
        {
            _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>(
                (view, presenter) => presenter.SetErrorContext(context));
        }
    }
}
