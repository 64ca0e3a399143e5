/*
 * Declares the calls that show a list of saved registrations, set whether registrations are saved,
 * and clear the shown registration data.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase.RegistrationManagementUseCase
{
    public interface IRegistrationManagementPresenterOutput : IPresenterOutputBase
    {
        void PopulateRegistrationList(IEnumerable<RegistrationPersistenceDto> registrations);

        void PopulateSaveRegistration(bool saveRegistration);

        void ClearRegistrationData();
    }
}
