using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    /// <summary>A saved registration as the registration pages show it.</summary>
    public class RegistrationPersistenceDto
    {
        public string RegistrationCode { get; set; }

        public string CustomDescription { get; set; }

        public string FriendlyRegionName { get; set; }

        public bool RememberMeSetting { get; set; }

        /// <summary>The text that names this registration in a list: its description, else its code.</summary>
        public string CustomRegistrationData()
        {
            return string.IsNullOrEmpty(CustomDescription) ? RegistrationCode : CustomDescription;
        }

        public static RegistrationPersistenceDto From(RegistrationCodePersistenceEntity registration) =>
            new RegistrationPersistenceDto
            {
                RegistrationCode = registration.RegistrationCode,
                CustomDescription = registration.CustomDescription,
                FriendlyRegionName = Region.GetFriendlyName(registration.RegionKey),
                RememberMeSetting = registration.RememberMe
            };
    }
}
