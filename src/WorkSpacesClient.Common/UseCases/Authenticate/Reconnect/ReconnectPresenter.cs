using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;

namespace WorkSpacesClient.Common.UseCases.Authenticate.Reconnect
{
    /// <summary>The transition page shown while the client reconnects with the previous session's credentials.</summary>
    public class ReconnectPresenter : PresenterBase<IReconnectPresenterOutput>, IReconnectPresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private readonly ISessionManager _sessionManager;
        private ReconnectAuthenticationMethod _method;

        public ReconnectPresenter(IAuthenticateManager authenticateManager, ISessionManager sessionManager)
        {
            _authenticateManager = authenticateManager;
            _sessionManager = sessionManager;
        }

        public void Initialise(ReconnectAuthenticationMethod method)
        {
            _method = method;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }
    }
}
