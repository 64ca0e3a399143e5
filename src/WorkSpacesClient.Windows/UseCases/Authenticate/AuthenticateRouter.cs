/*
 * Routes the authentication flow to its next screen by asking the navigation service for a view
 * model and presenter pair, typed by the presenter's input and output interfaces. Each method that
 * carries data passes a callback that receives the view model and presenter and hands that data to
 * the presenter through Initialise, SetWarpDriveAuthInfo or SetErrorContext. The presenter is
 * therefore seeded by the navigation call itself and needs no separate setup step. The session
 * manager is read only for cached credentials of the current session.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.Authenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Common.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Common.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.DeviceAuthentication;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reauthenticate;
using WorkSpacesClient.Windows.UseCases.Authenticate.Reconnect;
using WorkSpacesClient.Windows.UseCases.Authenticate.SSOAuthentication;
using WorkSpacesClient.Windows.UseCases.ErrorUseCase;
using WorkSpacesClient.Windows.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Windows.UseCases.RegistrationUseCase;

namespace WorkSpacesClient.Windows.UseCases.Authenticate;

public class AuthenticateRouter : IAuthenticateRouter
{
    private readonly INavigationService _navigationService;
    private readonly ISessionManager _sessionManager;

    public AuthenticateRouter(INavigationService navigationService, ISessionManager sessionManager)
    {
        _navigationService = navigationService;
        _sessionManager = sessionManager;
    }

    public void NavigateToAuthenticationCompleteUseCase()
    {
        // Completion moves on to preparing the workspace, and because no data is passed, no setup
        // callback is given.
        _navigationService.NavigateTo<PrepareWorkspaceViewModel, PrepareWorkspacePresenter,
            IPrepareWorkspacePresenterInput, IPrepareWorkspacePresenterOutput>();
    }

    public void NavigateToBeginPreSessionUseCase(WarpdriveSuccessAuthCredentials credentials)
    {
        // The credentials are captured by the lambda and given to the presenter, not the view
        // model; the view model type comes from this platform's BeginPreSessionUseCase namespace,
        // while the presenter and its interfaces are the shared Common ones.
        _navigationService
            .NavigateTo<BeginPreSessionUseCase.BeginPreSessionViewModel, Common.UseCases.BeginPreSessionUseCase.BeginPreSessionPresenter,
                Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterInput,
                Common.UseCases.BeginPreSessionUseCase.IBeginPreSessionPresenterOutput>(
                (vm, p) => { p.SetWarpDriveAuthInfo(credentials); });
    }

    public void NavigateToRegisterUseCase()
    {
        _navigationService.NavigateTo<RegistrationViewModel, RegistrationPresenter, IRegistrationPresenterInput,
            IRegistrationPresenterOutput>();
    }

    public void NavigateToReauthenticate()
    {
        // A new ReauthenticateAuthenticationMethod is created on each call, so no method instance
        // is shared between reauthentication attempts.
        _navigationService
            .NavigateTo<ReauthenticateViewModel, ReauthenticatePresenter, IReauthenticatePresenterInput,
                IReauthenticatePresenterOutput>((vm, p) => p.Initialise(new ReauthenticateAuthenticationMethod()));
    }

    public void NavigateToWarpDrive(WarpDriveAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
    {
        // The WarpDrive, SSO and device routes all pass the chosen method together with the
        // startup configuration to Initialise, while reconnect passes only its method.
        _navigationService
            .NavigateTo<WarpDriveAuthenticationWebViewModel, WarpDriveAuthenticationPresenter, IWarpDriveAuthenticationPresenterInput
                , IWarpDriveAuthenticationPresenterOutput>((vm, p) => p.Initialise(method, startUpConfigDto));
    }

    public void NavigateToSSO(SSOAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
    {
        _navigationService
            .NavigateTo<SSOAuthenticationViewModel, SSOAuthenticationPresenter, ISSOAuthenticationPresenterInput,
                ISSOAuthenticationPresenterOutput>((vm, p) => p.Initialise(method, startUpConfigDto));
    }

    public void NavigateToReconnect(ReconnectAuthenticationMethod method)
    {
        _navigationService.NavigateTo<ReconnectViewModel, ReconnectPresenter, IReconnectPresenterInput, IReconnectPresenterOutput>((vm, p) => p.Initialise(method));
    }

    public void NavigateToDeviceAuth(DeviceAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
    {
        _navigationService.NavigateTo<DeviceAuthentication.DeviceAuthenticationViewModel, DeviceAuthenticationPresenter, IDeviceAuthenticationPresenterInput, IDeviceAuthenticationPresenterOutput>((vm, p) => p.Initialise(method, startUpConfigDto));
    }

    public void NavigateToErrorUseCase(ErrorContextDto context)
    {
        // The error context reaches the presenter through SetErrorContext rather than Initialise.
        _navigationService.NavigateTo<ErrorViewModel, ErrorPresenter, IErrorPresenterInput, IErrorPresenterOutput>((vm, p) => p.SetErrorContext(context));
   }

    /// <summary>
    /// Returns true when there is no current session or when any of the cached username, password
    /// or auth code is null. The null-conditional access makes a missing session count as empty, so
    /// true means at least one credential is unavailable.
    /// </summary>
    private bool PreviousSessionCredentialsEmpty()
    {
        return _sessionManager.CurrentSession?.CachedUsername is null ||
               _sessionManager.CurrentSession?.CachedPassword is null ||
               _sessionManager.CurrentSession?.CachedAuthCode is null;
    }
}
