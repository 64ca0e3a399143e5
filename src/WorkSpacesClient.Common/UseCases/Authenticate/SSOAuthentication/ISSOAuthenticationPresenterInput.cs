using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication
{
    /// <summary>
    /// These are the calls an SSO sign-in view makes on its presenter: complete with the provider's
    /// answer, retry, change registration code, or go to an error page.
    /// </summary>
    public interface ISSOAuthenticationPresenterInput : IPresenterInputBase
    {
        Task CompleteUseCaseAsync(string authState, string authCode, string authProvider);

        void Retry();

        void SelectRegistrationCode();

        void NavigateToPageLoadedTimeOutErrorPage();

        void NavigateToGenericErrorUserCase();
    }
}
