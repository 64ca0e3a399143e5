/*
 * Backs the manage-registrations dialog with the setting persistence interactor. On begin, it
 * shows the save-registrations flag and then the saved list. The later calls wait on the
 * interactor's tasks, so each returns only after the store has been updated. The session manager
 * tells whether someone is signed in, which decides both the in-use marker and the remember-me
 * alert. The registration gateway supplies the administrator's remember-me setting.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase
{
    /// <summary>The manage-registrations dialog: lists, edits and removes the saved registrations.</summary>
    public class RegistrationManagementPresenter : PresenterBase<IRegistrationManagementPresenterOutput>,
        IRegistrationManagementPersenterInput
    {
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly ISessionManager _sessionManager;
        private readonly IRegistrationGateway _registrationGateway;

        public RegistrationManagementPresenter(ISettingPersistenceInteractor settingPersistenceInteractor,
            ISessionManager sessionManager, IRegistrationGateway registrationGateway)
        {
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _sessionManager = sessionManager;
            _registrationGateway = registrationGateway;
        }

        /// <summary>Whether the current registration is signed in, so that the first one is shown "in use".</summary>
        public bool DisplayInUse => _sessionManager.CurrentSession != null;

        public override async Task BeginUseCase()
        {
            Output?.PopulateSaveRegistration(await _settingPersistenceInteractor.GetSaveRegistrations());
            PopulateRegistrationList(await _settingPersistenceInteractor.GetRegistrationList());
        }

        public void SaveSaveRegistration(bool saveRegistration)
        {
            // An unchanged flag returns early, so setting the same value again neither writes nor
            // refreshes the view.
            if (_settingPersistenceInteractor.GetSaveRegistrations().GetAwaiter().GetResult() == saveRegistration)
            {
                return;
            }
            _settingPersistenceInteractor.SetSaveRegistrations(saveRegistration).GetAwaiter().GetResult();
            // Turning saving on reloads the stored list into the view; turning it off clears the
            // registration data from the view.
            if (saveRegistration)
            {
                PopulateRegistrationList(_settingPersistenceInteractor.GetRegistrationList().GetAwaiter().GetResult());
            }
            else
            {
                Output?.ClearRegistrationData();
            }
        }

        public void RemoveRegistration(string registrationCode)
        {
            // Removal goes to the store only; this method does not refresh the view's list.
            _settingPersistenceInteractor.RemoveRegistration(registrationCode).GetAwaiter().GetResult();
        }

        /// <summary>A changed "Keep me logged in" takes effect at the next sign-in, which a signed-in user is told.</summary>
        public bool ShowRememberMeAlert(bool oldRememberMe, bool newRememberMe) => oldRememberMe != newRememberMe && DisplayInUse;

        public void UpdateRememberMeForCurrentSession(bool rememberMe)
        {
            // Without a current registration, nothing is written. With one, its code and custom
            // description are kept and only the remember-me flag changes.
            var current = _settingPersistenceInteractor.GetCurrentRegistration().GetAwaiter().GetResult();
            if (current != null)
            {
                _settingPersistenceInteractor.UpdateRegistration(current.RegistrationCode, current.CustomDescription, rememberMe)
                    .GetAwaiter().GetResult();
            }
        }

        public void SaveRegistrationChange(RegistrationPersistenceDto registration)
        {
            // All three fields are written from the DTO, so the caller must pass the whole edited
            // registration, not just the changed field.
            _settingPersistenceInteractor.UpdateRegistration(registration.RegistrationCode, registration.CustomDescription,
                registration.RememberMeSetting).GetAwaiter().GetResult();
        }

        public async Task<bool> GetRemoteRememberMeAdminSetting(string registrationCode)
        {
            try
            {
                // Any failure is logged and yields false, so callers cannot tell an unreachable
                // service from a setting that is false.
                return await _registrationGateway.GetRememberMeAdminSettingAsync(registrationCode);
            }
            catch (Exception e)
            {
                Log.Warning("Could not read the remember-me setting of {0}: {1}", registrationCode, e.Message);
                return false;
            }
        }

        private void PopulateRegistrationList(List<RegistrationCodePersistenceEntity> registrations)
        {
            // Each stored entity is mapped through RegistrationPersistenceDto.From, keeping the
            // stored order.
            Output?.PopulateRegistrationList(registrations.Select(RegistrationPersistenceDto.From).ToList());
        }
    }
}
