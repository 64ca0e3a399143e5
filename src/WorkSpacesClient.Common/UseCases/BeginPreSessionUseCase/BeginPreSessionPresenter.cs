/*
 * Picks the registration code to sign in with: the start-up config's, or else the saved current
 * registration. It looks that code up with the registration service, caches its branding and
 * co-branding assets, and routes to authentication with the sign-in methods it maps. A missing
 * registration or a non-retryable refusal routes back to registration; any other failure goes to
 * the error page as a network problem. WarpDrive credentials given through SetWarpDriveAuthInfo
 * are attached to the WarpDrive method, so that call must come before BeginUseCase to take effect.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.BeginPreSessionUseCase
{
    /// <summary>The page before sign-in: finds the current registration's sign-in methods and starts them.</summary>
    public class BeginPreSessionPresenter : PresenterBase<IBeginPreSessionPresenterOutput>, IBeginPreSessionPresenterInput
    {
        private readonly IBeginPreSessionRouter _router;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly IRegistrationGateway _registrationGateway;
        private readonly ClientCustomizationCache _customizationCache;
        private readonly ICobrandingInteractor _cobrandingInteractor;
        /// <summary>
        /// This is used only to seed the WarpDrive method built in ToMethod, and stays null unless
        /// SetWarpDriveAuthInfo was called.
        /// </summary>
        private WarpdriveSuccessAuthCredentials _warpDriveAuthInfo;

        public BeginPreSessionPresenter(IBeginPreSessionRouter router, ISettingPersistenceInteractor settingPersistenceInteractor,
            IRegistrationGateway registrationGateway, ClientCustomizationCache customizationCache, ICobrandingInteractor cobrandingInteractor)
        {
            _router = router;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _registrationGateway = registrationGateway;
            _customizationCache = customizationCache;
            _cobrandingInteractor = cobrandingInteractor;
        }

        /// <summary>
        /// When null, BeginUseCase uses a fresh config. In either case it may write the resolved
        /// registration code into the config.
        /// </summary>
        public StartUpConfigDto StartUpConfigDto { get; set; }

        public void SetWarpDriveAuthInfo(WarpdriveSuccessAuthCredentials warpDriveAuthInfo)
        {
            _warpDriveAuthInfo = warpDriveAuthInfo;
        }

        public override async Task BeginUseCase()
        {
            // The config is created outside the try so the catch blocks can log its registration
            // code.
            var config = StartUpConfigDto ?? new StartUpConfigDto();
            try
            {
                if (string.IsNullOrEmpty(config.RegistrationCode))
                {
                    // The saved registration may be null, which leaves the code empty and sends
                    // the user back to registration below.
                    config.RegistrationCode = (await _settingPersistenceInteractor.GetCurrentRegistration().ConfigureAwait(true))?.RegistrationCode;
                }
                if (string.IsNullOrEmpty(config.RegistrationCode))
                {
                    Log.Info("No current registration; back to registration");
                    _router.NavigateToRegisterUseCase();
                    return;
                }

                var directory = await _registrationGateway.LookupRegistrationCodeAsync(config.RegistrationCode).ConfigureAwait(true);
                // The caches are filled before routing so later pages can read them. They are
                // overwritten even when the lookup returns null for either value.
                _customizationCache.CachedBranding = directory.Branding;
                _cobrandingInteractor.SetCachedAssets(directory.WsAssets);
                // Unknown names map to null and are dropped, so an empty list reaches
                // authentication when none is recognized. Example: ["WarpDrive", "Foo", "sso"]
                // gives a WarpDrive and an SSO method, in that order. A null lookup result throws
                // here and ends in the general catch.
                var methods = directory.AuthMethods.Select(ToMethod).Where(method => method != null).ToList();
                // This logs the raw names, including any that were dropped.
                Log.Info("Registration {0} signs in with: {1}", config.RegistrationCode, string.Join(", ", directory.AuthMethods));
                _router.NavigateToAuthenticationUseCase(methods, config);
            }
            catch (RegistrationException ex) when (!ex.IsRetryable)
            {
                // Only a refusal marked not retryable returns to registration. A retryable one
                // falls to the general catch and the network error page.
                Log.Warning("Registration {0} refused: {1}", config.RegistrationCode, ex.Message);
                _router.NavigateToRegisterUseCase();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to read the sign-in methods: {0}", ex.Message);
                // Every other exception, including one from reading the saved registration, is
                // shown as network unavailable.
                _router.NavigateToErrorUseCase(new ErrorContextDto(ErrorCode.NetworkUnavailable));
            }
        }

        private BaseAuthenticationMethod ToMethod(string name)
        {
            // Upper-casing makes the match case-insensitive; a null name falls to default.
            switch (name?.ToUpperInvariant())
            {
                case "WARPDRIVE":
                    // Each name builds a new method, so duplicate names give duplicate methods.
                    return new WarpDriveAuthenticationMethod { Credentials = _warpDriveAuthInfo };
                case "SSO":
                    return new SSOAuthenticationMethod();
                case "DEVICE":
                    return new DeviceAuthenticationMethod();
                default:
                    Log.Warning("Unknown sign-in method {0}", name);
                    return null;
            }
        }
    }
}
