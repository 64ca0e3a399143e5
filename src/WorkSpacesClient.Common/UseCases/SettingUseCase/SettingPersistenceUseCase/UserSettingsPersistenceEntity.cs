namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The user's settings as they are written to disk.</summary>
    public class UserSettingsPersistenceEntity
    {
        public RegistrationCodePersistenceEntity CurrentRegistration { get; set; }
    }
}
