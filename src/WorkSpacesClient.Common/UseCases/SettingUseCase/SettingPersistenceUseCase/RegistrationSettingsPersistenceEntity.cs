namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>The saved registrations, the current one first, and whether the user lets the client save them.</summary>
    public class RegistrationSettingsPersistenceEntity
    {
        public bool SaveRegistrations { get; set; } = true;

        public List<RegistrationCodePersistenceEntity> Registrations { get; set; } = new List<RegistrationCodePersistenceEntity>();
    }
}
