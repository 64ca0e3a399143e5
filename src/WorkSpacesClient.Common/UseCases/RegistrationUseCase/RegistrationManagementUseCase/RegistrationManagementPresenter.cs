using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase
{
    /// <summary>The manage-registrations dialog: lists, edits and removes the saved registrations.</summary>
    public class RegistrationManagementPresenter : PresenterBase<IRegistrationManagementPresenterOutput>,
        IRegistrationManagementPersenterInput
    {
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;
        private readonly ISessionManager _sessionManager;

        public RegistrationManagementPresenter(ISettingPersistenceInteractor settingPersistenceInteractor,
            ISessionManager sessionManager)
        {
            _settingPersistenceInteractor = settingPersistenceInteractor;
            _sessionManager = sessionManager;
        }

        public bool DisplayInUse => throw new NotImplementedException();

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void SaveSaveRegistration(bool saveRegistration)
        {
            throw new NotImplementedException();
        }

        public void RemoveRegistration(string registrationCode)
        {
            throw new NotImplementedException();
        }

        public bool ShowRememberMeAlert(bool oldRememberMe, bool newRememberMe)
        {
            throw new NotImplementedException();
        }

        public void UpdateRememberMeForCurrentSession(bool rememberMe)
        {
            throw new NotImplementedException();
        }

        public void SaveRegistrationChange(RegistrationPersistenceDto registration)
        {
            throw new NotImplementedException();
        }

        public Task<bool> GetRemoteRememberMeAdminSetting(string registrationCode)
        {
            throw new NotImplementedException();
        }
    }
}
