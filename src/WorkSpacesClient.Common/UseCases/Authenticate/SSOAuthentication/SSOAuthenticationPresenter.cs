using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.SSOAuthentication
{
    /// <summary>Signs the user in with the identity provider, whose answer a second client instance passes back.</summary>
    public class SSOAuthenticationPresenter : PresenterBase<ISSOAuthenticationPresenterOutput>, ISSOAuthenticationPresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private SSOAuthenticationMethod _method;
        private StartUpConfigDto _startUpConfigDto;

        public SSOAuthenticationPresenter(IAuthenticateManager authenticateManager)
        {
            _authenticateManager = authenticateManager;
        }

        public void Initialise(SSOAuthenticationMethod method, StartUpConfigDto startUpConfigDto)
        {
            _method = method;
            _startUpConfigDto = startUpConfigDto;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public Task CompleteUseCaseAsync(string authState, string authCode, string authProvider)
        {
            throw new NotImplementedException();
        }

        public void Retry()
        {
            throw new NotImplementedException();
        }

        public void SelectRegistrationCode()
        {
            throw new NotImplementedException();
        }

        public void NavigateToPageLoadedTimeOutErrorPage()
        {
            throw new NotImplementedException();
        }

        public void NavigateToGenericErrorUserCase()
        {
            throw new NotImplementedException();
        }
    }
}
