namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    public interface ISettingPersistenceInteractor
    {
        Task<List<RegistrationCodePersistenceEntity>> GetRegistrationList();
    }
}
