/*
 * Signs the user in again with the username and password cached on the current session, handing
 * them to the authenticate manager as what this method gathered. When either cached value is
 * missing, it reports a failure for its method instead. Initialise is expected to run before
 * BeginUseCase, because both manager calls identify the step by the stored method.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate.Reauthenticate
{
    /// <summary>The transition page shown while the client signs in again after a session ended.</summary>
    public class ReauthenticatePresenter : PresenterBase<IReauthenticatePresenterOutput>, IReauthenticatePresenterInput
    {
        private readonly IAuthenticateManager _authenticateManager;
        private readonly ISessionManager _sessionManager;
        private ReauthenticateAuthenticationMethod _method;

        public ReauthenticatePresenter(IAuthenticateManager authenticateManager, ISessionManager sessionManager)
        {
            _authenticateManager = authenticateManager;
            _sessionManager = sessionManager;
        }

        public void Initialise(ReauthenticateAuthenticationMethod method)
        {
            _method = method;
        }

        public override async Task BeginUseCase()
        {
            var session = _sessionManager.CurrentSession;
            // The null-conditional makes a missing session take the same failure path as missing
            // credentials. The password is checked separately, so a username alone is not enough.
            if (session?.CachedUsername == null || session.CachedPassword == null)
            {
                Log.Info("No cached credentials to sign in again with");
                _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
                return;
            }

            Log.Info("Signing in again as {0}", session.CachedUsername);
            // The cached SecureString reference is passed as it is; the manager decides whether
            // this runs the next method or signs in.
            await _authenticateManager.ContinueAsync(_method,
                new BrokerAuthenticateRequestDto { UserName = session.CachedUsername, Password = session.CachedPassword }).ConfigureAwait(true);
        }
    }
}
