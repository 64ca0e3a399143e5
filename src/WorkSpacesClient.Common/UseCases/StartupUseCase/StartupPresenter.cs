/*
 * Decides where the client goes at launch, using the options that a link or the command line
 * supplied. BeginUseCase prefers the link's options to the command line's. It launches a Homerun
 * file straight away. Otherwise it registers any supplied code, then sends the user to
 * registration when there is no current registration, or to pre-session sign-in with the current
 * registration's code.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.RegistrationUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;

namespace WorkSpacesClient.Common.UseCases.StartupUseCase
{
    /// <summary>Chooses the first page: registration, or sign-in with the current registration.</summary>
    public class StartupPresenter
    {
        private readonly IStartupRouter _router;
        private readonly CliGateway _cliGateway;
        private readonly UriSchemeGateway _uriSchemeGateway;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly RegistrationInteractor _registrationInteractor;
        private readonly IDesktopUpdateInteractor _desktopUpdateInteractor;

        public StartupPresenter(IStartupRouter router, CliGateway cliGateway, UriSchemeGateway uriSchemeGateway,
            ISettingPersistenceInteractor settingPersistenceInteractor, RegistrationInteractor registrationInteractor,
            IDesktopUpdateInteractor desktopUpdateInteractor)
        {
            _router = router;
            _cliGateway = cliGateway;
            _uriSchemeGateway = uriSchemeGateway;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _registrationInteractor = registrationInteractor;
            _desktopUpdateInteractor = desktopUpdateInteractor;
        }

        public async Task BeginUseCase()
        {
            var startUpConfig = _uriSchemeGateway.GetStartUpConfig() ?? _cliGateway.GetStartUpConfig() ?? new StartUpConfigDto();
            if (startUpConfig.HomerunFile != null)
            {
                _router.NavigateToHomerunUseCase(startUpConfig.HomerunFile);
                return;
            }
            // An empty code counts as no code, the same as a missing one.
            var registersCode = !string.IsNullOrEmpty(startUpConfig.RegistrationCode);
            if (registersCode)
            {
                try
                {
                    await _registrationInteractor.RegisterAsync(startUpConfig.RegistrationCode);
                }
                catch (Exception e)
                {
                    // A failed registration ends start-up on the registration page; it does not
                    // fall back to the registration stored earlier.
                    Log.Warning("The start-up registration code was not registered: {0}", e.Message);
                    _router.NavigateToRegisterUseCase();
                    return;
                }
            }
            var current = await _settingPersistenceInteractor.GetCurrentRegistration();
            if (current == null)
            {
                _router.NavigateToRegisterUseCase();
                return;
            }
            // The update feed is refreshed from the current registration's region only when no
            // code was registered during this start-up.
            if (!registersCode)
            {
                _desktopUpdateInteractor.RefreshUpdateFeed(new Region(current.RegionKey));
            }
            // Whatever code was supplied, sign-in uses the stored current registration's code, and
            // the link's SSO fields pass along unchanged.
            startUpConfig.RegistrationCode = current.RegistrationCode;
            _router.NavigateToBeginPresessionUseCase(true, startUpConfig);
        }
    }
}
