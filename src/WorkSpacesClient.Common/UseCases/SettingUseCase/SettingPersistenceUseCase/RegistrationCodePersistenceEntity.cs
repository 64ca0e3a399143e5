namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>A saved registration code as it is written to disk.</summary>
    public class RegistrationCodePersistenceEntity
    {
        public string RegistrationCode { get; set; }

        public string RegionKey { get; set; }

        public string OrgName { get; set; }

        public string CustomDescription { get; set; }

        public bool RememberMe { get; set; }
    }
}
