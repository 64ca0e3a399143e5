/*
 * Fills the session-ended page from the disconnect reason and the current session, and passes its
 * navigation commands on to the router. SetDisconnectReason starts from a default title with links
 * shown. The switch on the reason then picks the message and, for some reasons, replaces the title
 * or hides the reconnect button.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Localization;

namespace WorkSpacesClient.Common.UseCases.SessionEndedUseCase
{
    /// <summary>The page shown when a streaming session has ended, saying why.</summary>
    public class SessionEndedPresenter : PresenterBase<ISessionEndedPresenterOutput>, ISessionEndedPresenterInput
    {
        private readonly ISessionEndedRouter _router;
        private readonly ISessionManager _sessionManager;

        public SessionEndedPresenter(ISessionEndedRouter router, ISessionManager sessionManager)
        {
            _router = router;
            _sessionManager = sessionManager;
        }

        public void SetDisconnectReason(DisconnectReason disconnectReason)
        {
            Log.Info("Session ended: {0}", disconnectReason);
            // The session may be null; the user name and code then stay null instead of throwing.
            var session = _sessionManager.CurrentSession;
            // CustomDescription carries the registration code here, not a user-written
            // description.
            var dto = new SessionEndedDto
            {
                Title = LocalizedStrings.SESSION_ENDED_TITLE,
                UserName = session?.CachedUsername,
                CustomDescription = session?.RegistrationCode?.Code,
                ShouldShowLinks = true
            };
            // Paired cases share one message, and any reason not named here falls to the protocol
            // message.
            switch (disconnectReason)
            {
                case DisconnectReason.ClientDisconnect:
                case DisconnectReason.UserRequested:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_USER_MESSAGE;
                    break;
                case DisconnectReason.ClosedByAgent:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_AGENT_MESSAGE;
                    break;
                case DisconnectReason.IdleClientClosed:
                    dto.Title = LocalizedStrings.IDLE_DISCONNECT_TIMEOUT_TITLE;
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_IDLE_MESSAGE;
                    break;
                case DisconnectReason.ServerUnreachable:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_NETWORK_MESSAGE;
                    break;
                case DisconnectReason.SessionNotFound:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_NOT_FOUND_MESSAGE;
                    break;
                // Only this case hides the reconnect button, and it also swaps in the
                // sign-in-expired title.
                case DisconnectReason.InvalidSessionToken:
                    dto.Title = LocalizedStrings.SIGN_IN_EXPIRED_TITLE;
                    dto.LocalizedMessage = LocalizedStrings.SIGN_IN_EXPIRED_MESSAGE;
                    dto.ShouldHideReconnectButton = true;
                    break;
                case DisconnectReason.TopologyMismatch:
                case DisconnectReason.WindowLayoutParseError:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_LAYOUT_MESSAGE;
                    break;
                default:
                    dto.LocalizedMessage = LocalizedStrings.SESSION_ENDED_PROTOCOL_MESSAGE;
                    break;
            }
            Output?.SetData(dto);
        }

        /// <summary>
        /// This and NavigateToPinPage both lead to the login page; the router interface offers no
        /// PIN page.
        /// </summary>
        public void NavigateToBeginPreSessionUseCase()
        {
            _router.NavigateToLogin();
        }

        public void NavigateToPinPage()
        {
            _router.NavigateToLogin();
        }

        public void NavigateToRegistrationUseCase()
        {
            _router.NavigateToRegistration();
        }

        public void NavigateToReconnectUseCase()
        {
            _router.NavigateToReconnect();
        }
    }
}
