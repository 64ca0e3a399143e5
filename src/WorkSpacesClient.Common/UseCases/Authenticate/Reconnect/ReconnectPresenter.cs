/*
 * Reconnects with the auth code cached on the current session instead of a password, passing the
 * code and the cached username to the authenticate manager. With no method set, it goes straight
 * to a full sign-in again. With no cached code, it reports a failure for its method, which the
 * manager turns into a full sign-in.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;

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

        public override async Task BeginUseCase()
        {
            // A presenter started without Initialise has no method to report against, so it
            // restarts sign-in rather than calling Fail or ContinueAsync with null.
            if (_method == null)
            {
                _authenticateManager.BeginReauthenticate();
                return;
            }

            var session = _sessionManager.CurrentSession;
            // This covers a missing session as well as a null or empty code.
            if (string.IsNullOrEmpty(session?.CachedAuthCode))
            {
                Log.Info("No cached auth code to reconnect with");
                _authenticateManager.Fail(_method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
                return;
            }

            // The username may be null here, since only the auth code is checked.
            Log.Info("Reconnecting as {0}", session.CachedUsername);
            await _authenticateManager.ContinueAsync(_method,
                new BrokerAuthenticateRequestDto { AuthCode = session.CachedAuthCode, UserName = session.CachedUsername }).ConfigureAwait(true);
        }
    }
}
