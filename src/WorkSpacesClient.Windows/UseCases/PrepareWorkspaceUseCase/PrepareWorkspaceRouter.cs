/*
 * Turns the outcomes of workspace preparation into the next screen or session. Screen changes go
 * through the navigation service, usually with a callback that hands the presenter the data it
 * needs, such as an allocated PCoIP resource, a broker response or an authentication method.
 * Highlander and DCV streaming skip navigation and ask the session factory to construct the
 * session directly. The dialog service, instance settings interactor and GA checker are stored at
 * construction but not used by any route.
 */
using WorkSpacesClient.Common;
using WorkSpacesClient.Common.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.UseCases.CommonInteractors;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.InSession.Highlander;

namespace WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;

public class PrepareWorkspaceRouter : IPrepareWorkspaceRouter
{
    private readonly INavigationService _navigationService;
    private readonly WindowsSessionFactory _sessionFactory;
    private readonly DialogService _dialogService;
    private readonly IInstanceSettingsInteractor _instanceSettingsInteractor;
    private readonly IWspGAChecker _wspGAChecker;

    public PrepareWorkspaceRouter(INavigationService navigationService, WindowsSessionFactory sessionFactory,
        DialogService dialogService, IInstanceSettingsInteractor instanceSettingsInteractor,
        IWspGAChecker wspGAChecker)
    {
        _navigationService = navigationService;
        _sessionFactory = sessionFactory;
        _dialogService = dialogService;
        _instanceSettingsInteractor = instanceSettingsInteractor;
        _wspGAChecker = wspGAChecker;
    }

    public void NavigateToReconnectUseCase()
    {
        _navigationService.NavigateTo<ReconnectViewModel, ReconnectPresenter, IReconnectPresenterInput,
            IReconnectPresenterOutput>();
    }

    public void NavigateToBeginPreSessionUseCase()
    {
        _navigationService.NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter,
            IBeginPreSessionPresenterInput, IBeginPreSessionPresenterOutput>();
    }

    public void NavigateToRegisterUseCase()
    {
        _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
            IRegistrationPresenterOutput>();
    }

    /// <summary>
    /// Moves to the PCoIP provision screen with the allocated resource, so the presenter can finish
    /// provisioning before streaming starts.
    /// </summary>
    public void NavigateToPcoipSessionProvisionUseCase(PcoipAllocatedResource pcoipAllocatedResource)
    {
        // The view model is written with its namespace because this namespace has a type-level
        // route to the provision screen elsewhere.
        _navigationService.NavigateTo<PcoipSessionProvisionUseCase.SessionProvisionViewModel,
            SessionProvisionPresenter,
            ISessionProvisionPresenterInput, ISessionProvisionPresenterOutput
        >((view, presenter) => { presenter.Initialise(pcoipAllocatedResource); });
    }

    /// <summary>
    /// Highlander sessions are built straight from the prepared resource, with no status screen in
    /// between.
    /// </summary>
    public void NavigateToHighlanderStreamingUseCase(PreparedHighlanderResource highlanderResource)
    {
        _sessionFactory.ConstructHighlanderSession(highlanderResource);
    }

    public void NavigateToErrorUseCase(ErrorContextDto context)
    {
        _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>(
            (view, presenter) =>
            {
                // The presenter receives the error context inside the NavigateTo call, before the
                // screen is used.
                presenter.SetErrorContext(context);
            });
    }

    public void NavigateToSessionEndedUseCase()
    {
        // The reason is fixed as ClientDisconnect, the same way as the session-provision route.
        _navigationService.NavigateTo<SessionEndedViewModel, SessionEndedPresenter, ISessionEndedPresenterInput,
            ISessionEndedPresenterOutput
        >((view, presenter) => { presenter.SetDisconnectReason(DisconnectReason.ClientDisconnect); });
    }

    /// <summary>
    /// The smart card PIN screen receives the raw broker allocation response, which the presenter
    /// keeps for after the PIN is entered.
    /// </summary>
    public void NavigateToSmartCardPinUseCase(BrokerAllocateResourceResponseDto brokerAllocateResource)
    {
        _navigationService.NavigateTo<SmartCardPinViewModel, SmartCardPinPresenter, ISmartCardPinPresenterInput,
            ISmartCardPinPresenterOutput>((view, presenter) => { presenter.SetAllocatedResource(brokerAllocateResource); });
    }

    public void NavigateToDcvStreamingUseCase(PreparedDcvResource dcvResource)
    {
        // DCV sessions, like Highlander, are built by the factory rather than reached through
        // navigation.
        _sessionFactory.ConstructDcvSession(dcvResource);
    }

    /// <summary>
    /// Opens the web authentication screen and hands the presenter the chosen method to start with.
    /// </summary>
    public void NavigateToWarpDrive(WarpDriveAuthenticationMethod method)
    {
        _navigationService.NavigateTo<WarpDriveAuthenticationWebViewModel, 
            WarpDriveAuthenticationPresenter,
            IWarpDriveAuthenticationPresenterInput, IWarpDriveAuthenticationPresenterOutput>((view, presenter) =>
        {
            presenter.Initialise(method);
        });
    }
}
