/*
 * The calls the registration view makes into its presenter: submitting a code and refreshing the
 * list of saved codes.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    public interface IRegistrationPresenterInput : IPresenterInputBase
    {
        Task SubmitRegistration(string registrationCode);

        void PopulateRegistrationCodeList();
    }
}
