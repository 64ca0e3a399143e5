/*
 * Declares what the manage-registrations dialog asks of its presenter: whether registrations are
 * kept, removing or editing one, handling the Keep me logged in choice and reading the
 * administrator's remember-me setting from the service.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase
{
    public interface IRegistrationManagementPersenterInput : IPresenterInputBase
    {
        bool DisplayInUse { get; }

        void SaveSaveRegistration(bool saveRegistration);

        void RemoveRegistration(string registrationCode);

        bool ShowRememberMeAlert(bool oldRememberMe, bool newRememberMe);

        void UpdateRememberMeForCurrentSession(bool rememberMe);

        void SaveRegistrationChange(RegistrationPersistenceDto registration);

        Task<bool> GetRemoteRememberMeAdminSetting(string registrationCode);
    }
}
