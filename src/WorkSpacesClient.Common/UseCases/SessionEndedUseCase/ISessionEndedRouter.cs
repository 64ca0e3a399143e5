/*
 * The pages the session-ended page can send the user to.
 */
namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    public interface ISessionEndedRouter
    {
        void NavigateToReconnect();
        void NavigateToLogin();
        void NavigateToRegistration();
    }
}
