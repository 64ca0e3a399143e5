/*
 * Checks the pages shown after a failure or a disconnect: the error page's title, icon and buttons
 * for each error code, the session-ended page for each disconnect reason, the error dialog, and
 * launching a session from a Homerun description file. Presenters write into _routerCalls and
 * _outputCalls, and ShowError and EndSession return the single DTO their presenter outputs. The
 * last test reaches the Homerun page from the command line through RegistrationHarness.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.BaseWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.HighlanderHomerunUseCase;
using WorkSpacesClient.Common.UseCases.SessionEndedUseCase;
using WorkSpacesClient.Tests.Registration;
using Xunit;

namespace WorkSpacesClient.Tests.WorkspaceStatus
{
    /// <summary>The error page, the session-ended page, error dialogs and the Homerun launch.</summary>
    [Collection("LocalizedStrings")]
    public class StatusPagesTests
    {
        private readonly List<Call> _routerCalls = new List<Call>();
        private readonly List<Call> _outputCalls = new List<Call>();

        /// <summary>
        /// Assert.Single fails unless the presenter made exactly one output call, so a second
        /// ShowError in the same test needs _outputCalls cleared first.
        /// </summary>
        private ErrorUiContextDTO ShowError(ErrorContextDto context)
        {
            var presenter = new ErrorPresenter(Recorder.Create<IErrorRouter>(_routerCalls));
            presenter.SetInput(Recorder.Create<IErrorPresenterOutput>(_outputCalls));
            presenter.SetErrorContext(context);
            return (ErrorUiContextDTO)Assert.Single(_outputCalls).Args[0];
        }

        [Theory]
        // code, title key, icon (N no network, I informational, E error), buttons (L login, P PIN, R reconnect, C change registration, F refresh)
        [InlineData(ErrorCode.AuthenticationFailed, "SIGN_IN_FAILED_TITLE", "E", "LC")]
        [InlineData(ErrorCode.AuthenticationExpired, "SIGN_IN_EXPIRED_TITLE", "I", "L")]
        [InlineData(ErrorCode.SmartCardAuthenticationFailed, "SMART_CARD_SIGN_IN_FAILED_TITLE", "E", "LP")]
        [InlineData(ErrorCode.NetworkUnavailable, "NO_NETWORK_TITLE", "N", "LR")]
        [InlineData(ErrorCode.WorkspaceNotFound, "NO_WORKSPACE_TITLE", "I", "LC")]
        [InlineData(ErrorCode.WorkspaceUnavailable, "WORKSPACE_UNAVAILABLE_TITLE", "E", "LF")]
        [InlineData(ErrorCode.SessionProvisionFailed, "CONNECTION_FAILED_TITLE", "E", "LR")]
        public void EachErrorCodeGivesItsTitleIconAndButtons(ErrorCode code, string titleKey, string icon, string buttons)
        {
            var ui = ShowError(new ErrorContextDto(code));

            Assert.Equal(LocalizedStrings.LocalizationManager[titleKey], ui.ErrorTitle);
            Assert.False(string.IsNullOrEmpty(ui.LocalizedErrorDescription));
            // The icon is encoded by precedence: no-network over informational, otherwise the
            // error icon.
            Assert.Equal(icon, ui.ShouldShowNoNetworkIcon ? "N" : ui.ShouldShowInfomationalIcon ? "I" : "E");
            // Button letters are joined in a fixed L, P, R, C, F order so one string compares the
            // whole set; for example AuthenticationFailed gives "LC".
            Assert.Equal(buttons, (ui.ShouldShowBackToLogin ? "L" : "") + (ui.ShouldShowBackToPinPage ? "P" : "") +
                (ui.ShouldShowReconnectButton ? "R" : "") + (ui.ShouldShowChangeRegistrationButton ? "C" : "") +
                (ui.ActionButtonType == ButtonType.Refresh ? "F" : ""));
        }

        [Fact]
        public void RefreshPreparesTheWorkspaceAgainOrRunsTheFailingUseCasesRetry()
        {
            var retried = 0;
            // The WorkspaceStartFailed button routes to NavigateToPinPage, the only route this
            // test records.
            ShowError(new ErrorContextDto(ErrorCode.WorkspaceStartFailed)).ButtonAction();
            // Cleared so the second ShowError's single-call check sees only its own output.
            _outputCalls.Clear();
            var network = ShowError(new ErrorContextDto(ErrorCode.NetworkUnavailable, () => retried++));
            // NetworkUnavailable with a retry delegate shows a Refresh button whose action runs
            // the delegate once, with no route.
            network.ButtonAction();

            Assert.Equal("NavigateToPinPage", Assert.Single(_routerCalls).Name);
            Assert.Equal(ButtonType.Refresh, network.ActionButtonType);
            Assert.Equal(1, retried);
        }

        private SessionEndedDto EndSession(DisconnectReason reason)
        {
            // The session supplies the user name and registration code that the session-ended page
            // shows.
            var sessionManager = new SessionManager
            {
                CurrentSession = new Session
                {
                    CachedUsername = "alice",
                    RegistrationCode = new RegistrationCode { Code = "WSpdx+ABC123", Region = new Region("wspdx") }
                }
            };
            var presenter = new SessionEndedPresenter(Recorder.Create<ISessionEndedRouter>(_routerCalls), sessionManager);
            presenter.SetInput(Recorder.Create<ISessionEndedPresenterOutput>(_outputCalls));
            presenter.SetDisconnectReason(reason);
            return (SessionEndedDto)Assert.Single(_outputCalls, c => c.Name == "SetData").Args[0];
        }

        /// <summary>
        /// Only an invalid session token hides the reconnect button, and every reason keeps the
        /// links and shows the registration code as the description.
        /// </summary>
        [Theory]
        [InlineData(DisconnectReason.UserRequested, "SESSION_ENDED_TITLE", "SESSION_ENDED_USER_MESSAGE", false)]
        [InlineData(DisconnectReason.IdleClientClosed, "IDLE_DISCONNECT_TIMEOUT_TITLE", "SESSION_ENDED_IDLE_MESSAGE", false)]
        [InlineData(DisconnectReason.InvalidSessionToken, "SIGN_IN_EXPIRED_TITLE", "SIGN_IN_EXPIRED_MESSAGE", true)]
        [InlineData(DisconnectReason.ProtocolError, "SESSION_ENDED_TITLE", "SESSION_ENDED_PROTOCOL_MESSAGE", false)]
        public void EachDisconnectReasonGivesItsSessionEndedPage(DisconnectReason reason, string titleKey, string messageKey, bool hideReconnect)
        {
            var dto = EndSession(reason);

            Assert.Equal(LocalizedStrings.LocalizationManager[titleKey], dto.Title);
            Assert.Equal(LocalizedStrings.LocalizationManager[messageKey], dto.LocalizedMessage);
            Assert.Equal(hideReconnect, dto.ShouldHideReconnectButton);
            Assert.Equal("alice", dto.UserName);
            Assert.Equal("WSpdx+ABC123", dto.CustomDescription);
            Assert.True(dto.ShouldShowLinks);
        }

        [Fact]
        public void ErrorDialogShowsTheContextsTitleAndMessage()
        {
            var context = new ErrorDialogContext(ErrorCode.FullScreenOnSelectedMonitorFail, "Full screen", "Not on these monitors");
            var presenter = new ErrorDialogPresenter();
            presenter.SetInput(Recorder.Create<IErrorDialogPresenterOutput>(_outputCalls));

            presenter.SetErrorContext(context);

            // The dialog passes on the very context instance it was given.
            Assert.Same(context, Assert.Single(_outputCalls, c => c.Name == "SetErrorContext").Args[0]);
        }

        /// <summary>
        /// Cases: a DCV description, a Highlander description, malformed JSON, and a port that is
        /// not a number, where the last two fail with HomerunLaunchFailed.
        /// </summary>
        [Theory]
        [InlineData("{\"Protocol\":\"DCV\",\"SessionId\":\"s-1\",\"AuthToken\":\"t-1\",\"Host\":\"127.0.9.9\",\"Port\":8443}", "NavigateToDcvStreaming")]
        [InlineData("{\"CgsId\":\"cgs-1\",\"CghAddress\":\"127.0.9.8\",\"Username\":\"carol\",\"HighlanderSessionId\":\"h-1\"}", "NavigateToHighlanderStreaming")]
        [InlineData("{ not json", "NavigateToErrorUseCase")]
        [InlineData("{\"Protocol\":\"DCV\",\"Port\":\"not a port\"}", "NavigateToErrorUseCase")]
        public async Task HomerunLaunchesTheDescribedSession(string description, string expectedRoute)
        {
            using var device = new TestDevice();
            // TestDevice does not create its folder, so the test does; disposing the device
            // deletes the folder and the file.
            Directory.CreateDirectory(device.AppDataFolder);
            var file = Path.Combine(device.AppDataFolder, "homerun.json");
            File.WriteAllText(file, description);
            var presenter = new HighlanderHomerunPresenter(Recorder.Create<IHighlanderHomerunRouter>(_routerCalls));
            presenter.Initialise(file);

            await presenter.BeginUseCase();

            var call = Assert.Single(_routerCalls);
            Assert.Equal(expectedRoute, call.Name);
            switch (call.Args[0])
            {
                case DcvResourceSummary dcv:
                    Assert.Equal(("s-1", "t-1", "127.0.9.9", (ushort)8443), (dcv.SessionId, dcv.AuthToken, dcv.Host, dcv.Port));
                    break;
                case HighlanderResourceSummary wsp:
                    Assert.Equal(("cgs-1", "127.0.9.8", "h-1"), (wsp.CgsId, wsp.CghAddress, wsp.HighlanderSessionId));
                    break;
                default:
                    Assert.Equal(ErrorCode.HomerunLaunchFailed, ((ErrorContextDto)call.Args[0]).ErrorCode);
                    break;
            }
        }

        [Fact]
        public async Task HomerunCommandLineOpensTheHomerunPage()
        {
            using var harness = new RegistrationHarness();

            // A --homerun argument at startup must open only the Homerun page.
            await harness.Startup(new[] { "--homerun", "session.json" }).BeginUseCase();

            Assert.Equal("Homerun", Assert.Single(harness.Router.Pages));
        }
    }
}
