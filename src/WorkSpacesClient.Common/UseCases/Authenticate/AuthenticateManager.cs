/*
 * Drives sign-in as a queue of authentication methods. ProceedTo fills the queue and opens the
 * first method's page. Each page calls ContinueAsync with what it gathered, which is merged into
 * one broker request before the next method opens. After the last method, the request goes to the
 * authentication gateway: success stores a new session with cached credentials and routes to
 * completion, and any failure goes through Fail. BeginReauthenticate picks a cached-credential
 * method for the current session, and _signingIn tells ContinueAsync whether a WarpDrive result
 * belongs to a running queue.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.Authenticate.WarpDriveAuthentication;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;

namespace WorkSpacesClient.Common.UseCases.Authenticate
{
    /// <summary>Runs a registration's sign-in methods one after the other, then hands over to workspace preparation.</summary>
    public class AuthenticateManager : IAuthenticateManager
    {
        private readonly IAuthenticateRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IAuthenticationGateway _authenticationGateway;
        /// <summary>
        /// Methods still to show; ProceedTo replaces it and Fail empties it.
        /// </summary>
        private Queue<BaseAuthenticationMethod> _pendingMethods = new Queue<BaseAuthenticationMethod>();
        private StartUpConfigDto _startUpConfigDto;
        /// <summary>
        /// The credentials gathered so far across all methods of one sign-in.
        /// </summary>
        private BrokerAuthenticateRequestDto _request = new BrokerAuthenticateRequestDto();
        /// <summary>
        /// True from ProceedTo until the broker accepts the sign-in or Fail runs.
        /// </summary>
        private bool _signingIn;

        public AuthenticateManager(IAuthenticateRouter router, ISessionManager sessionManager, IAuthenticationGateway authenticationGateway)
        {
            _router = router;
            _sessionManager = sessionManager;
            _authenticationGateway = authenticationGateway;
        }

        public void ProceedTo(IEnumerable<BaseAuthenticationMethod> methods, StartUpConfigDto startUpConfigDto)
        {
            // A null method list counts as empty.
            _pendingMethods = new Queue<BaseAuthenticationMethod>(methods ?? Enumerable.Empty<BaseAuthenticationMethod>());
            _startUpConfigDto = startUpConfigDto;
            _request = new BrokerAuthenticateRequestDto { RegistrationCode = startUpConfigDto?.RegistrationCode };
            _signingIn = true;
            Log.Info("Sign-in with {0} method(s) for registration {1}", _pendingMethods.Count, startUpConfigDto?.RegistrationCode);
            // With nothing to show, the error page appears instead of any sign-in page.
            if (_pendingMethods.Count == 0)
            {
                _router.NavigateToErrorUseCase(new ErrorContextDto(ErrorCode.AuthenticationFailed));
                return;
            }
            NavigateTo(_pendingMethods.Dequeue());
        }

        public void BeginReauthenticate()
        {
            var session = _sessionManager.CurrentSession;
            var config = new StartUpConfigDto { RegistrationCode = session?.RegistrationCode?.Code };
            // A cached auth code wins. User name and password are used only when both are cached,
            // and with neither the user starts over in pre-session.
            if (!string.IsNullOrEmpty(session?.CachedAuthCode))
            {
                ProceedTo(new BaseAuthenticationMethod[] { new ReconnectAuthenticationMethod() }, config);
            }
            else if (session?.CachedUsername != null && session.CachedPassword != null)
            {
                ProceedTo(new BaseAuthenticationMethod[] { new ReauthenticateAuthenticationMethod() }, config);
            }
            else
            {
                _router.NavigateToBeginPreSessionUseCase(null);
            }
        }

        public async Task ContinueAsync(BaseAuthenticationMethod method, BrokerAuthenticateRequestDto gathered)
        {
            // Outside a running sign-in, WarpDrive credentials go straight to pre-session instead
            // of to the broker.
            if (!_signingIn && method is WarpDriveAuthenticationMethod)
            {
                _router.NavigateToBeginPreSessionUseCase(new WarpdriveSuccessAuthCredentials
                {
                    AuthCode = gathered?.AuthCode, UserName = gathered?.UserName, Password = gathered?.Password,
                });
                return;
            }
            // Each field keeps its earlier value unless this method supplies one. For example,
            // WarpDrive gives a user name and password, device authentication then adds
            // certificates, and the final request holds all three.
            _request.AuthCode = gathered?.AuthCode ?? _request.AuthCode;
            _request.UserName = gathered?.UserName ?? _request.UserName;
            _request.Password = gathered?.Password ?? _request.Password;
            _request.DeviceCertificates = gathered?.DeviceCertificates ?? _request.DeviceCertificates;
            _request.SmartCardCertificate = gathered?.SmartCardCertificate ?? _request.SmartCardCertificate;
            // The broker is called once, and only after the last queued method has continued.
            if (_pendingMethods.Count > 0)
            {
                NavigateTo(_pendingMethods.Dequeue());
                return;
            }

            BrokerAuthenticateResponseDto response;
            try
            {
                response = await _authenticationGateway.AuthenticateAsync(_request).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error("Broker authentication failed: {0}", ex.Message);
                // Any gateway exception is reported as network unavailable, not as a refused
                // sign-in.
                Fail(method, new ErrorContextDto(ErrorCode.NetworkUnavailable));
                return;
            }

            if (!response.Success)
            {
                Log.Warning("Broker refused the sign-in: {0}", response.ErrorMessage);
                Fail(method, new ErrorContextDto(ErrorCode.AuthenticationFailed));
                return;
            }

            // Cleared before the session is stored, so a later WarpDrive result goes to
            // pre-session.
            _signingIn = false;
            Log.Info("Signed in as {0}", response.UserName);
            // Replaces the current session. The registration code is the one sign-in began with;
            // region, user name, auth code and login type come from the broker, and the password
            // from the gathered request.
            _sessionManager.CurrentSession = new Session
            {
                RegistrationCode = new RegistrationCode { Code = _request.RegistrationCode, Region = new Region(response.Region) },
                CachedUsername = response.UserName,
                CachedPassword = _request.Password,
                CachedAuthCode = response.AuthCode,
                LoginType = response.LoginType,
            };
            _router.NavigateToAuthenticationCompleteUseCase();
        }

        public void Fail(BaseAuthenticationMethod method, ErrorContextDto context)
        {
            // Emptying the queue stops any remaining methods of this sign-in.
            _pendingMethods.Clear();
            _signingIn = false;
            // For a cached-credential method, the cached code and password are cleared. The next
            // BeginReauthenticate then finds neither and sends the user to pre-session, as this
            // branch does now.
            if (method is ReconnectAuthenticationMethod || method is ReauthenticateAuthenticationMethod)
            {
                Log.Info("Cached sign-in no longer accepted; signing in again");
                if (_sessionManager.CurrentSession != null)
                {
                    _sessionManager.CurrentSession.CachedAuthCode = null;
                    _sessionManager.CurrentSession.CachedPassword = null;
                }
                _router.NavigateToBeginPreSessionUseCase(null);
                return;
            }
            _router.NavigateToErrorUseCase(context);
        }

        private void NavigateTo(BaseAuthenticationMethod method)
        {
            switch (method)
            {
                // A WarpDrive method that already carries credentials skips its page and continues
                // at once without being awaited. This case must stay above the plain WarpDrive
                // case, which matches every WarpDrive method.
                case WarpDriveAuthenticationMethod { Credentials: { } credentials } warpDrive:
                    _ = ContinueAsync(warpDrive, new BrokerAuthenticateRequestDto
                    {
                        AuthCode = credentials.AuthCode, UserName = credentials.UserName, Password = credentials.Password,
                    });
                    break;
                case WarpDriveAuthenticationMethod warpDrive:
                    _router.NavigateToWarpDrive(warpDrive, _startUpConfigDto);
                    break;
                case SSOAuthenticationMethod sso:
                    _router.NavigateToSSO(sso, _startUpConfigDto);
                    break;
                case DeviceAuthenticationMethod device:
                    _router.NavigateToDeviceAuth(device, _startUpConfigDto);
                    break;
                case ReconnectAuthenticationMethod reconnect:
                    _router.NavigateToReconnect(reconnect);
                    break;
                case ReauthenticateAuthenticationMethod:
                    _router.NavigateToReauthenticate();
                    break;
            }
        }
    }
}
