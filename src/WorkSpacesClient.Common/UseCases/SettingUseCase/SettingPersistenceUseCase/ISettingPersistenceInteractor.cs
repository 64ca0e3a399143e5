namespace WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase
{
    public interface ISettingPersistenceInteractor
    {
        /// <summary>The saved registrations, the current one first.</summary>
        Task<List<RegistrationCodePersistenceEntity>> GetRegistrationList();

        /// <summary>The registration in use, or null before any registration.</summary>
        Task<RegistrationCodePersistenceEntity> GetCurrentRegistration();

        /// <summary>Makes a registration current and, while saving is on, puts it first in the saved list.</summary>
        Task SetCurrentRegistration(RegistrationCodePersistenceEntity registration);

        /// <summary>Removes a saved registration; the current one is not removed (returns false).</summary>
        Task<bool> RemoveRegistration(string registrationCode);

        Task UpdateRegistration(string registrationCode, string customDescription, bool rememberMe);

        Task<bool> GetSaveRegistrations();

        /// <summary>Turns saving on or off; either way the saved list starts again from the current registration.</summary>
        Task SetSaveRegistrations(bool saveRegistrations);
    }
}
