using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    /// <summary>The registration page: looks a code up, saves it, and goes on to sign-in.</summary>
    public class RegistrationPresenter : PresenterBase<IRegistrationPresenterOutput>, IRegistrationPresenterInput
    {
        private readonly IRegistrationRouter _router;
        private readonly ISettingPersistenceInteractor _settingPersistenceInteractor;

        public RegistrationPresenter(IRegistrationRouter router, ISettingPersistenceInteractor settingPersistenceInteractor)
        {
            _router = router;
            _settingPersistenceInteractor = settingPersistenceInteractor;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public Task SubmitRegistration(string registrationCode)
        {
            throw new NotImplementedException();
        }

        public void PopulateRegistrationCodeList()
        {
            throw new NotImplementedException();
        }
    }
}
