/*
 * Tests workspace preparation, PCoIP session provisioning and the status page against _services,
 * which both signs users in and holds the workspace records the presenters change. Each test first
 * signs in, so _sessionManager holds the session the presenters read, then builds a presenter
 * whose router and output are recorders writing into _routerCalls and _outputCalls. Assertions
 * read navigation and UI calls from those lists and workspace state from _services.State. xUnit
 * creates a new instance for each test, so these fields start fresh each time, and tests in the
 * LocalizedStrings collection never run in parallel with each other.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonInteractors.AuthenticateInteractor.Methods;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.ErrorUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.SessionProvisionUseCase;
using WorkSpacesClient.Common.Utils;
using WorkSpacesServices;
using Xunit;

namespace WorkSpacesClient.Tests.WorkspaceStatus
{
    /// <summary>Workspace preparation, PCoIP provisioning and the status page, over the services stand-in.</summary>
    [Collection("LocalizedStrings")]
    public class PrepareWorkspaceTests
    {
        private readonly WorkSpacesServicesStandIn _services = new WorkSpacesServicesStandIn();
        private readonly SessionManager _sessionManager = new SessionManager();
        private readonly List<Call> _routerCalls = new List<Call>();
        private readonly List<Call> _outputCalls = new List<Call>();

        /// <summary>Signs in with the broker stand-in and keeps the session as sign-in leaves it.</summary>
        private async Task<Session> SignIn(string code, string user, string pin = null)
        {
            // Signs in with the password, unless a PIN is given, in which case it is a smart card
            // sign-in with that PIN and no password.
            var response = await _services.AuthenticateAsync(new BrokerAuthenticateRequestDto
            {
                RegistrationCode = code,
                UserName = user,
                Password = pin == null ? StringUtils.ToSecureString("Passw0rd!") : null,
                SmartCardPin = pin == null ? null : StringUtils.ToSecureString(pin),
            });
            // The broker's error message becomes the failure text when sign-in fails.
            Assert.True(response.Success, response.ErrorMessage);
            // The assignment both makes this the current session the presenters read and returns
            // it, so a test can then alter it.
            return _sessionManager.CurrentSession = new Session
            {
                RegistrationCode = new RegistrationCode { Code = code, Region = new Region(response.Region) },
                CachedUsername = response.UserName,
                CachedAuthCode = response.AuthCode,
                LoginType = response.LoginType,
            };
        }

        /// <summary>
        /// PollInterval defaults to zero, so polling tests do not wait between polls; the cancel
        /// test passes five minutes to keep the presenter waiting.
        /// </summary>
        private PrepareWorkspacePresenter Prepare(TimeSpan pollInterval = default)
        {
            var presenter = new PrepareWorkspacePresenter(Recorder.Create<IPrepareWorkspaceRouter>(_routerCalls), _sessionManager,
                _services, new CobrandingInteractor(), new ClientCustomizationCache(), new MenuInteractor()) { PollInterval = pollInterval };
            presenter.SetInput(Recorder.Create<IPrepareWorkspacePresenterOutput>(_outputCalls));
            return presenter;
        }

        /// <summary>
        /// Fails unless exactly one recorded call has the name, then returns that call's arguments.
        /// </summary>
        private static object[] Single(List<Call> calls, string name) => Assert.Single(calls, c => c.Name == name).Args;

        /// <summary>
        /// Fails unless exactly one workspace record belongs to the user.
        /// </summary>
        private WorkspaceRecord Workspace(string user) => _services.State.Workspaces.Single(w => w.UserName == user);

        [Fact]
        public async Task StoppedWorkspaceIsStartedPolledAndAllocatedToDcvStreaming()
        {
            // Alice's workspace needs starting, so the progress bar and the starting title appear
            // before it is polled to AVAILABLE.
            await SignIn("WSpdx+ABC123", "alice");

            await Prepare().BeginUseCase();

            Assert.Equal(new object[] { "alice", "WSpdx+ABC123" }, Single(_outputCalls, "StartProgressBar"));
            Assert.Equal("alice", Single(_outputCalls, "SetUsername")[0]);
            Assert.Equal("WSpdx+ABC123", Single(_outputCalls, "SetRegistrationCode")[0]);
            Assert.Contains(_outputCalls, c => c.Name == "SetTitle" && (string)c.Args[0] == LocalizedStrings.STARTING_YOUR_WORKSPACE);
            Assert.Contains(_outputCalls, c => c.Name == "SetWsAssets");
            // The DCV resource must carry the session id and token the services gave the workspace
            // record, plus the gateway host and port.
            var dcv = (PreparedDcvResource)Single(_routerCalls, "NavigateToDcvStreamingUseCase")[0];
            var workspace = Workspace("alice");
            Assert.Equal("AVAILABLE", workspace.State);
            Assert.Equal(workspace.SessionId, dcv.SessionId);
            Assert.Equal(workspace.SessionToken, dcv.AuthBlob);
            Assert.Equal("127.0.1.21", dcv.DcvTcpGatewayHost);
            Assert.Equal((ushort)8443, dcv.TcpPort);
            Assert.Single(_routerCalls);
        }

        [Theory]
        [InlineData("SLiad+QWE456", "bob", "NavigateToPcoipSessionProvisionUseCase")]
        [InlineData("WSdub+ZXC789", "carol", "NavigateToHighlanderStreamingUseCase")]
        public async Task AvailableWorkspaceIsAllocatedToItsProtocol(string code, string user, string expectedRoute)
        {
            // These workspaces are already available, so there is no progress bar and exactly one
            // route to the protocol's streaming step.
            await SignIn(code, user);

            await Prepare().BeginUseCase();

            var call = Assert.Single(_routerCalls);
            Assert.Equal(expectedRoute, call.Name);
            Assert.DoesNotContain(_outputCalls, c => c.Name == "StartProgressBar");
            // The Highlander resource holds its token as a SecureString, so it is converted back
            // before comparing.
            if (call.Args[0] is PreparedHighlanderResource wsp)
            {
                Assert.Equal("127.0.3.47", wsp.CghAddress);
                Assert.Equal(Workspace(user).SessionToken, StringUtils.FromSecureString(wsp.AuthBlob));
            }
            else
            {
                Assert.Equal(Workspace(user).SessionId, ((PcoipAllocatedResource)call.Args[0]).SessionId);
            }
        }

        [Theory]
        [InlineData("SLiad+QWE456", "bob", "NavigateToSmartCardPinUseCase")]
        [InlineData("WSpdx+ABC123", "alice", "NavigateToDcvStreamingUseCase")]
        public async Task SmartCardSignInAsksThePinBeforePcoipOnly(string code, string user, string expectedRoute)
        {
            // Bob gets a card PIN so his smart card sign-in succeeds; Alice signs in by smart card
            // too, yet her DCV workspace is allocated without asking for a PIN.
            _services.State.Users.Single(u => u.UserName == "bob").SmartCardPin = "246810";
            await SignIn(code, user, pin: user == "bob" ? "246810" : "123456");

            await Prepare().BeginUseCase();

            var call = Assert.Single(_routerCalls);
            Assert.Equal(expectedRoute, call.Name);
            // For PCoIP the PIN page receives the whole allocation response, whose resource must
            // be Bob's allocated session.
            if (call.Args[0] is BrokerAllocateResourceResponseDto allocation)
            {
                Assert.Equal(Workspace("bob").SessionId, allocation.PcoipResource.SessionId);
            }
        }

        [Fact]
        public async Task ExpiredSignInGoesBackToWarpDrive()
        {
            var session = await SignIn("WSdub+ZXC789", "carol");
            // An auth code the services never issued makes the presenter send the user back to
            // WarpDrive without allocating a session.
            session.CachedAuthCode = "issued-by-an-earlier-broker";

            await Prepare().BeginUseCase();

            Assert.IsType<WarpDriveAuthenticationMethod>(Single(_routerCalls, "NavigateToWarpDrive")[0]);
            Assert.Null(Workspace("carol").SessionId);
        }

        [Fact]
        public async Task CancelStopsPollingAndGoesBack()
        {
            await SignIn("WSpdx+ABC123", "alice");
            var presenter = Prepare(TimeSpan.FromMinutes(5));

            // BeginUseCase is not awaited, so the cancel arrives while the presenter waits between
            // polls; WaitAsync turns a hang into a failure after ten seconds.
            var preparing = presenter.BeginUseCase();
            presenter.CancelOperation();
            await preparing.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal("NavigateToBeginPreSessionUseCase", Assert.Single(_routerCalls).Name);
            // The workspace stays STARTING with no session, so cancelling stops polling and
            // allocation alike.
            Assert.Equal("STARTING", Workspace("alice").State);
            Assert.Null(Workspace("alice").SessionId);
        }

        /// <summary>
        /// Cases: a removed record gives WorkspaceNotFound, and an ERROR or SUSPENDED state gives
        /// WorkspaceUnavailable.
        /// </summary>
        [Theory]
        [InlineData("WSdub+ZXC789", "carol", null, ErrorCode.WorkspaceNotFound)]
        [InlineData("WSdub+ZXC789", "carol", "ERROR", ErrorCode.WorkspaceUnavailable)]
        [InlineData("SLiad+QWE456", "bob", "SUSPENDED", ErrorCode.WorkspaceUnavailable)]
        public async Task UnknownOrFailedWorkspaceGoesToTheErrorPage(string code, string user, string state, ErrorCode expected)
        {
            await SignIn(code, user);
            if (state == null)
            {
                _services.State.Workspaces.Remove(Workspace(user));
            }
            else
            {
                Workspace(user).State = state;
            }

            await Prepare().BeginUseCase();

            Assert.Equal(expected, ((ErrorContextDto)Single(_routerCalls, "NavigateToErrorUseCase")[0]).ErrorCode);
        }

        private SessionProvisionPresenter Provision(PcoipAllocatedResource allocated)
        {
            var presenter = new SessionProvisionPresenter(Recorder.Create<ISessionProvisionRouter>(_routerCalls), _sessionManager,
                _services, new CobrandingInteractor(), new ClientCustomizationCache());
            presenter.SetInput(Recorder.Create<ISessionProvisionPresenterOutput>(_outputCalls));
            presenter.Initialise(allocated);
            return presenter;
        }

        [Fact]
        public async Task PcoipAllocationIsProvisionedIntoTheStreamingResource()
        {
            var session = await SignIn("SLiad+QWE456", "bob");
            // The resource is allocated straight from the services so the provisioning presenter
            // gets a real allocation.
            var allocated = (await _services.AllocateResourceAsync(session, "ws-f5g6h7j8k")).PcoipResource;

            await Provision(allocated).BeginUseCase();

            var resource = (PreparedResource)Single(_routerCalls, "NavigateToStreamingUseCase")[0];
            Assert.Equal("127.0.2.34", resource.Ip);
            Assert.Equal(4172, resource.Port);
            Assert.Equal(allocated.SessionId, resource.SessionId);
            Assert.Equal(WorkSpacesClient.Common.InSession.Plugins.Display.WorkspaceHostOS.Windows, resource.OsType);
            Assert.Contains(_outputCalls, c => c.Name == "SetCancelButton");
        }

        [Fact]
        public async Task StaleOrCancelledPcoipAllocationIsNotStreamed()
        {
            var session = await SignIn("SLiad+QWE456", "bob");
            var stale = (await _services.AllocateResourceAsync(session, "ws-f5g6h7j8k")).PcoipResource;
            // A second allocation for the same workspace leaves the first one stale.
            var current = (await _services.AllocateResourceAsync(session, "ws-f5g6h7j8k")).PcoipResource;

            // Provisioning the stale allocation gives SessionProvisionFailed; the current one is
            // cancelled before it begins and goes back to pre-session, and neither is streamed.
            await Provision(stale).BeginUseCase();
            var cancelled = Provision(current);
            cancelled.CancelOperation();
            await cancelled.BeginUseCase();

            Assert.Equal(ErrorCode.SessionProvisionFailed, ((ErrorContextDto)Single(_routerCalls, "NavigateToErrorUseCase")[0]).ErrorCode);
            Assert.Equal("NavigateToBeginPreSessionUseCase", _routerCalls.Last().Name);
            Assert.DoesNotContain(_routerCalls, c => c.Name == "NavigateToStreamingUseCase");
        }

        [Theory]
        [InlineData("REBUILDING", "ShowRebuildSuccess")]
        [InlineData("UPDATING", "ShowChangeComputeTypeSuccess")]
        public async Task StatusPagePollsAChangingWorkspaceShowsSuccessAndPrepares(string change, string success)
        {
            await SignIn("WSdub+ZXC789", "carol");
            var workspace = Workspace("carol");
            workspace.State = change;
            workspace.TargetState = "AVAILABLE";
            // The workspace reaches AVAILABLE after three polls, which PollInterval zero lets
            // happen at once.
            workspace.PollsUntilTarget = 3;
            var presenter = new DisplayWorkspaceStatusPresenter(Recorder.Create<IDisplayWorkspaceStatusRouter>(_routerCalls),
                _sessionManager, _services, new CobrandingInteractor(), new ClientCustomizationCache()) { PollInterval = TimeSpan.Zero };
            presenter.SetInput(Recorder.Create<IDisplayWorkspaceStatusPresenterOutput>(_outputCalls));

            await presenter.BeginUseCase();

            Assert.Single(_outputCalls, c => c.Name == success);
            // The title is set before the success message, which is shown exactly once before the
            // presenter routes on to preparing the workspace.
            Assert.True(_outputCalls.FindIndex(c => c.Name == "SetTitle") < _outputCalls.FindIndex(c => c.Name == success));
            Assert.Equal("NavigateToPrepareWorkspaceUseCase", Assert.Single(_routerCalls).Name);
            Assert.Equal("AVAILABLE", workspace.State);
        }
    }
}
