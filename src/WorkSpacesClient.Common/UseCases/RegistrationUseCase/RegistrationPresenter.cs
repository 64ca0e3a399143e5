/*
 * Drives the registration page. Begin subscribes to locale changes, fills the saved-code list and
 * then shows the update banner if an update is available. Dispose removes the subscription.
 * Submitting hands the code to the registration interactor and turns any failure into a localized
 * error, with or without retry. On success, the view gets the assets and branding, and the router
 * opens the pre-session flow marked as a new session.
 */
using System.ComponentModel;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;
using WorkSpacesClient.Common.UseCases.DesktopUpdateUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    /// <summary>The registration page: looks a code up, saves it, and goes on to sign-in.</summary>
    public class RegistrationPresenter : PresenterBase<IRegistrationPresenterOutput>, IRegistrationPresenterInput
    {
        private readonly IRegistrationRouter _router;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly RegistrationInteractor _registrationInteractor;
        private readonly IDesktopUpdateInteractor _desktopUpdateInteractor;

        public RegistrationPresenter(IRegistrationRouter router, ISettingPersistenceInteractor settingPersistenceInteractor,
            RegistrationInteractor registrationInteractor, IDesktopUpdateInteractor desktopUpdateInteractor)
        {
            _router = router;
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _registrationInteractor = registrationInteractor;
            _desktopUpdateInteractor = desktopUpdateInteractor;
        }

        public override async Task BeginUseCase()
        {
            // This handler is removed in Dispose; without that, the manager would keep referencing
            // the presenter after disposal.
            LocalizedStrings.LocalizationManager.PropertyChanged += OnLanguageChanged;
            await PopulateRegistrationCodeListAsync();
            // The update check runs only after the list is filled, so a slow check does not hold
            // back the list.
            var isUpdateAvailable = await _desktopUpdateInteractor.IsUpdateAvailableAsync();
            Output?.SetClientUpdateBannerVisibility(isUpdateAvailable);
        }

        public async Task SubmitRegistration(string registrationCode)
        {
            RegistrationLookupDto registration;
            try
            {
                registration = await _registrationInteractor.RegisterAsync(registrationCode);
            }
            catch (RegistrationException e)
            {
                Log.Warning("Registration refused: {0}", e.Message);
                // IsRetryable decides the message: a retryable refusal is shown as the service
                // being unavailable, and any other refusal as an invalid code.
                if (e.IsRetryable)
                {
                    Output?.ShowErrorWithRetry(LocalizedStrings.REGISTRATION_SERVICE_UNAVAILABLE);
                }
                else
                {
                    Output?.ShowErrorWithoutRetry(LocalizedStrings.REGISTRATION_CODE_INVALID);
                }
                return;
            }
            catch (Exception e)
            {
                // Any exception other than a RegistrationException is shown as service unavailable
                // with a retry offered.
                Log.Error("Registration failed: {0}", e.Message);
                Output?.ShowErrorWithRetry(LocalizedStrings.REGISTRATION_SERVICE_UNAVAILABLE);
                return;
            }
            Output?.SetWsAssets(registration.WsAssets, registration.Branding);
            // Only the code travels in the start-up config; the interactor has already persisted
            // the region and organization name.
            _router.NavigateToBeginPresessionUseCase(true, new StartUpConfigDto { RegistrationCode = registration.RegistrationCode });
        }

        public void PopulateRegistrationCodeList()
        {
            // The task is discarded, which leaves no unobserved fault because the async method
            // catches and logs every exception.
            _ = PopulateRegistrationCodeListAsync();
        }

        public override void Dispose()
        {
            LocalizedStrings.LocalizationManager.PropertyChanged -= OnLanguageChanged;
            base.Dispose();
        }

        private async Task PopulateRegistrationCodeListAsync()
        {
            try
            {
                var registrations = await _settingPersistenceInteractor.GetRegistrationList();
                Output?.SetRegistrationList(registrations.Select(RegistrationPersistenceDto.From).ToList());
            }
            catch (Exception e)
            {
                Log.Error("Could not read the saved registrations: {0}", e.Message);
            }
        }

        private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to CurrentLocale are forwarded; other property changes on the manager
            // are ignored.
            if (e.PropertyName == nameof(LocalizationManager.CurrentLocale))
            {
                Output?.LanguageChanged(sender, e);
            }
        }
    }
}
