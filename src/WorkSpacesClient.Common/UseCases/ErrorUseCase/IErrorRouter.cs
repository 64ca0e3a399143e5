/*
 * Pages the error page can send the user to: sign-in, PIN, reconnect or registration.
 */
namespace WorkSpacesClient.Common.UseCases.ErrorUseCase
{
    public interface IErrorRouter
    {
        void NavigateToLoginPage();
        void NavigateToPinPage();
        void NavigateToReconnect();
        void NavigateToRegistrationPage();
    }
}
