/*
 * Lets the registration presenter move on to the pre-session flow once a code is accepted.
 */
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.RegistrationUseCase
{
    public interface IRegistrationRouter
    {
        void NavigateToBeginPresessionUseCase(bool newSession, StartUpConfigDto startUpConfigDto);
    }
}
