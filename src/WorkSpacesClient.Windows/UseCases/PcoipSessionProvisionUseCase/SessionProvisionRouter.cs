/*
 * Turns session-provision outcomes into the next screen. Most routes call the navigation service
 * with a view model, a presenter and the presenter's input and output interfaces. Some pass a
 * callback that configures the presenter before the screen is used. Streaming does not navigate at
 * all and asks the session factory to construct a PCoIP session from the prepared resource.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.BeginPreSessionUseCase;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;
using WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;

namespace WorkSpacesClient.Windows.UseCases.PcoipSessionProvisionUseCase;

public class SessionProvisionRouter : ISessionProvisionRouter
{
    private readonly INavigationService _navigationService;
    private readonly WindowsSessionFactory _sessionFactory;

    public SessionProvisionRouter(INavigationService navigationService, WindowsSessionFactory sessionFactory)
    {
        _navigationService = navigationService;
        _sessionFactory = sessionFactory;
    }

    public void NavigateToReconnectUseCase()
    {
        _navigationService.NavigateTo<ReconnectViewModel, ReconnectPresenter, IReconnectPresenterInput,
            IReconnectPresenterOutput>();
    }

    public void NavigateToBeginPreSessionUseCase()
    {
        _navigationService.NavigateTo<BeginPreSessionViewModel, BeginPreSessionPresenter, IBeginPreSessionPresenterInput
            , IBeginPreSessionPresenterOutput>();
    }

    public void NavigateToRegisterUseCase()
    {
        _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
            IRegistrationPresenterOutput>();
    }

    /// <summary>
    /// The streaming session is set up by the factory instead of by a navigation call.
    /// </summary>
    public void NavigateToStreamingUseCase(PreparedResource resource)
    {
        _sessionFactory.ConstructPcoipSession(resource);
    }

    public void NavigateToErrorUseCase(ErrorContextDto context)
    {
        // The callback passes the error context into the presenter as part of the NavigateTo call.
        _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>(
            (view, presenter) =>
            {
                presenter.SetErrorContext(context);
            });
    }

    public void NavigateToSessionEndedUseCase()
    {
        // The disconnect reason is always ClientDisconnect; nothing the router receives can change
        // it.
        _navigationService.NavigateTo<SessionEndedViewModel, SessionEndedPresenter, ISessionEndedPresenterInput,
            ISessionEndedPresenterOutput
        >((view, presenter) => { presenter.SetDisconnectReason(DisconnectReason.ClientDisconnect); });
    }
}
