/*
 * Routes start-up to registration, pre-session sign-in with its options, or a Homerun file launch.
 */
namespace WorkSpacesClient.Common.UseCases.StartupUseCase
{
    public interface IStartupRouter
    {
        void NavigateToRegisterUseCase();
        void NavigateToBeginPresessionUseCase(bool newSession, StartUpConfigDto startUpConfigDto);
        void NavigateToHomerunUseCase(string homerunFile);
    }
}
