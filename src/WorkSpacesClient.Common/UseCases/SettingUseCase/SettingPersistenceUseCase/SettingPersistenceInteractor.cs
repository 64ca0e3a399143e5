namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The saved registrations.</summary>
    public class SettingPersistenceInteractor : ISettingPersistenceInteractor
    {
        public Task<List<RegistrationCodePersistenceEntity>> GetRegistrationList()
        {
            throw new NotImplementedException();
        }
    }
}
