/*
 * Runs an SSO sign-in. BeginUseCase looks up the registration's identity provider page, tags its
 * address with a fresh random state, shows it and starts a ten-minute timer. CompleteUseCaseAsync
 * later accepts an answer only if it carries that same state and a non-empty code, and then passes
 * the code to the authenticate manager. The fields _state and _signInTimeout are shared by these
 * steps, and Stop clears both on each exit it serves. Initialise supplies the method and startup
 * config that the later calls read.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication
{
    /// <summary>Signs the user in with the identity provider, whose answer a second client instance passes back.</summary>
    public class SSOAuthenticationPresenter : PresenterBase<ISSOAuthenticationPresenterOutput>, ISSOAuthenticationPresenterInput
    {
        /// <summary>
        /// How long the page waits for the identity provider's answer before it shows the time-out
        /// error. Stop, or an arriving answer, cancels the wait.
        /// </summary>
        private static readonly TimeSpan SignInTimeout = TimeSpan.FromMinutes(10);

        private readonly IAuthenticateManager _authenticateManager;
        private readonly IAuthenticationGateway _authenticationGateway;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        private readonly ClientCustomizationCache _customizationCache;
        private readonly IAuthenticateRouter _router;
        private readonly IDesktopUpdateInteractor _desktopUpdateInteractor;
        private SSOAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;
        /// <summary>
        /// The state of the sign-in in progress. It is null when no sign-in is pending, and
        /// CompleteUseCaseAsync then refuses any answer.
        /// </summary>
        private string _state;
        private CancellationTokenSource _signInTimeout;

        public SSOAuthenticationPresenter(IAuthenticateManager authenticateManager, IAuthenticationGateway authenticationGateway,
            ISettingPersistenceInteractor settingPersistenceInteractor, ICobrandingInteractor cobrandingInteractor,
            ClientCustomizationCache customizationCache, IAuthenticateRouter router,
            IDesktopUpdateInteractor desktopUpdateInteractor)
        {
            _authenticateManager = authenticateManager;
            _authenticationGateway = authenticationGateway;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _cobrandingInteractor = cobrandingInteractor;
            _customizationCache = customizationCache;
            _router = router;
            _desktopUpdateInteractor = desktopUpdateInteractor;
        }

        public void Initialise(SSOAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override async Task BeginUseCase()
        {
            try
            {
                // This subscribes to a static event, so Dispose unsubscribes it to stop the
                // localization manager from keeping this presenter referenced.
                LocalizedStrings.LocalizationManager.PropertyChanged += OnLanguageChanged;
                Output.SetClientUpdateBannerVisibility(await _desktopUpdateInteractor.IsUpdateAvailableAsync().ConfigureAwait(true));
                // A registration code given at startup takes priority over the stored
                // registration. If neither has one, the lookup still runs with null.
                var registrationCode = _startUpConfigDto?.RegistrationCode
                    ?? (await _settingPersistenceInteractor.GetCurrentRegistration().ConfigureAwait(true))?.RegistrationCode;
                var page = await _authenticationGateway.GetSignInPageAsync(registrationCode).ConfigureAwait(true);
                // The gateway returns no page for an unknown registration. The sign-in then fails
                // as AuthenticationFailed through Stop.
                if (page == null)
                {
                    Log.Warning("No identity provider for registration {0}", registrationCode);
                    NavigateToGenericErrorUserCase();
                    return;
                }

                var assets = _cobrandingInteractor.GetCachedAssets();
                // Branding is applied when either the legacy assets or the Windows branding is
                // cached. The SSO page is given an empty assets directory.
                if (assets != null || _customizationCache.CachedBranding?.DeviceTypeWindows != null)
                {
                    Output.SetCobrandingAssets(assets, _customizationCache.CachedBranding, string.Empty);
                }

                _state = Guid.NewGuid().ToString("N");
                var url = page.Url + (page.Url.Contains('?') ? "&" : "?") + "state=" + _state;
                Log.Info("SSO sign-in for registration {0} waits for state {1}", registrationCode, _state);
                Output.SetSignInUrl(new SSOUrl { Url = url, State = _state });
                Output.UncloakPage();
                // The continuation runs on the thread pool. Cancelling the token ends the delay as
                // canceled, so no time-out error is shown.
                _signInTimeout = new CancellationTokenSource();
                _ = Task.Delay(SignInTimeout, _signInTimeout.Token).ContinueWith(task =>
                {
                    if (!task.IsCanceled)
                    {
                        Log.Warning("No SSO answer within {0}", SignInTimeout);
                        Output?.ShowTimeOutError();
                    }
                }, TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                // Any failure while starting, including an error from the update check or a
                // lookup, is reported on the page itself.
                Log.Error("Unable to start the SSO sign-in: {0}", ex.Message);
                Output?.AuthFailed(ex.Message);
            }
        }

        public async Task CompleteUseCaseAsync(string authState, string authCode, string authProvider)
        {
            // The timer is cancelled and the view cleaned before the state check, so a refused
            // answer also stops the wait.
            _signInTimeout?.Cancel();
            Output?.CleanAuthResources();
            Output?.BringToFront();
            // An answer is refused when no sign-in is pending, the state differs, or the code is
            // empty. The refusal goes through the generic error path, which also clears the state.
            if (_state == null || authState != _state || string.IsNullOrEmpty(authCode))
            {
                Log.Warning("SSO answer refused: its state does not match this sign-in");
                NavigateToGenericErrorUserCase();
                return;
            }

            Log.Info("SSO answer received from {0}", authProvider);
            // The state is cleared before continuing, so a repeated answer with the same state
            // finds null and is refused.
            _state = null;
            await _authenticateManager.ContinueAsync(_method, new BrokerAuthenticateRequestDto { AuthCode = authCode }).ConfigureAwait(true);
        }

        public void Retry()
        {
            // Stop drops the current state and timer before the router opens a new SSO page with
            // the same method and config.
            Stop();
            _router.NavigateToSSO(_method, _startUpConfigDto);
        }

        public void SelectRegistrationCode()
        {
            Stop();
            _router.NavigateToRegisterUseCase();
        }

        public void NavigateToPageLoadedTimeOutErrorPage()
        {
            Stop();
            // Retry is passed along as the error page's retry action.
            _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.NetworkUnavailable, Retry));
        }

        public void NavigateToGenericErrorUserCase()
        {
            Stop();
            _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
        }

        private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocalizationManager.CurrentLocale))
            {
                Output?.LanguageChanged(sender, e);
            }
        }

        public override void Dispose()
        {
            LocalizedStrings.LocalizationManager.PropertyChanged -= OnLanguageChanged;
            Stop();
            base.Dispose();
        }

        /// <summary>
        /// Shared by the exit paths: it cancels the timer, forgets the state so that late answers
        /// are refused, and frees the view's auth resources.
        /// </summary>
        private void Stop()
        {
            _signInTimeout?.Cancel();
            _state = null;
            Output?.CleanAuthResources();
        }
    }
}
