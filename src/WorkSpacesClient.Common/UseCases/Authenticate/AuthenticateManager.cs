using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate
{
    /// <summary>Runs a registration's sign-in methods one after the other, then hands over to workspace preparation.</summary>
    public class AuthenticateManager : IAuthenticateManager
    {
        private readonly IAuthenticateRouter _router;
        private readonly ISessionManager _sessionManager;

        public AuthenticateManager(IAuthenticateRouter router, ISessionManager sessionManager)
        {
            _router = router;
            _sessionManager = sessionManager;
        }

        public void ProceedTo(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto)
        {
            throw new NotImplementedException();
        }

        public void BeginReauthenticate()
        {
            throw new NotImplementedException();
        }
    }
}
