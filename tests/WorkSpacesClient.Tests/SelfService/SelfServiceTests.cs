/*
 * Runs each self-service presenter against one WorkSpacesServicesStandIn whose State holds the
 * workspace records. Every test can therefore check both what the presenter sent out and what the
 * request changed on the workspace. Outputs, routers and the disconnect action are all recorders
 * over the single _calls list, so Names shows the order of calls across all of them. SignIn must
 * run before a presenter is built, because presenters read the session it stores in _sessions.
 * StatusPage then plays the status page that follows an action, polling with no delay.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;
using WorkSpacesClient.Common.UseCases.CommonGateways.Authentication;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.DisplayWorkspaceStatusUseCase;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.PrepareWorkspaceUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.ChangeComputeTypeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebootPresenter;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.RebuildPresenter;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.TerminateUseCase;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.WorkspaceInfoUseCase;
using WorkSpacesClient.Common.Utils;
using WorkSpacesServices;
using Xunit;

namespace WorkSpacesClient.Tests.SelfService
{
    [Collection("LocalizedStrings")]
    public class SelfServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so these fields and the
        /// recorded calls never carry over between tests.
        /// </summary>
        private readonly WorkSpacesServicesStandIn _services = new WorkSpacesServicesStandIn();
        private readonly SessionManager _sessions = new SessionManager();
        private readonly InSessionInteractor _inSession = new InSessionInteractor();
        private readonly List<Call> _calls = new List<Call>();

        private T Rec<T>() where T : class => Recorder.Create<T>(_calls);
        private IDisconnectWorkspaceMenuAction Disconnect => Rec<IDisconnectWorkspaceMenuAction>();
        private string[] Names => _calls.Select(c => c.Name).ToArray();
        /// <summary>
        /// Fails unless the named call was made exactly once, then returns its arguments.
        /// </summary>
        private object[] Args(string name) => Assert.Single(_calls, c => c.Name == name).Args;
        /// <summary>
        /// Single throws unless the user owns exactly one workspace record.
        /// </summary>
        private WorkspaceRecord Workspace(string user) => _services.State.Workspaces.Single(w => w.UserName == user);

        private async Task SignIn(string user)
        {
            // bob signs in with the SLiad code and every other user with the WSdub code.
            var code = user == "bob" ? "SLiad+QWE456" : "WSdub+ZXC789";
            var response = await _services.AuthenticateAsync(new BrokerAuthenticateRequestDto { RegistrationCode = code, UserName = user, Password = StringUtils.ToSecureString("Passw0rd!") });
            // The session carries the region the authentication response returned, the user name
            // and the auth code, which the presenters then use for their requests.
            _sessions.CurrentSession = new Session { RegistrationCode = new RegistrationCode { Code = code, Region = new Region(response.Region) }, CachedUsername = user, CachedAuthCode = response.AuthCode };
        }

        /// <summary>
        /// Wires a recorder in as the presenter's output and hands the presenter back, so
        /// construction and wiring fit in one expression. The constraint ties the recorder's type
        /// to the presenter's PresenterBase output type.
        /// </summary>
        private TP Recorded<TP, TOut>(TP presenter) where TP : PresenterBase<TOut> where TOut : class, IPresenterOutputBase
        {
            presenter.SetInput(Rec<TOut>());
            return presenter;
        }

        /// <summary>
        /// A zero PollInterval lets the status page poll again at once instead of waiting between
        /// checks.
        /// </summary>
        private Task StatusPage() => Recorded<DisplayWorkspaceStatusPresenter, IDisplayWorkspaceStatusPresenterOutput>(new DisplayWorkspaceStatusPresenter(
            Rec<IDisplayWorkspaceStatusRouter>(), _sessions, _services, new CobrandingInteractor(), new ClientCustomizationCache()) { PollInterval = TimeSpan.Zero }).BeginUseCase();

        [Fact]
        public async Task RebootPassesRebootingAndASecondIsRefused()
        {
            await SignIn("bob");
            var reboot = Recorded<RebootPresenter, IRebootPresenterOutput>(new RebootPresenter(_sessions, _services, Disconnect));

            // The first reboot closes the dialog and disconnects, leaving the workspace REBOOTING.
            reboot.Reboot();
            Assert.Equal(new[] { "Close", "DisconnectWorkspace" }, Names);
            Assert.Equal("REBOOTING", Workspace("bob").State);

            // A second reboot while the first is under way is expected to be refused with
            // SELF_SERVICE_ACTION_REFUSED.
            reboot.Reboot();
            Assert.Equal(LocalizedStrings.SELF_SERVICE_ACTION_REFUSED, Args("ShowErrorWithoutRetry")[0]);
            // The status page's polling is expected to end with the workspace back in AVAILABLE.
            await StatusPage();
            Assert.Equal("AVAILABLE", Workspace("bob").State);
        }

        [Fact]
        public async Task RebuildEndsTheSessionAndStatusPageShowsSuccess()
        {
            await SignIn("bob");
            Recorded<RebuildPresenter, IRebuildPresenterOutput>(new RebuildPresenter(_sessions, _services, Disconnect, _inSession)).Rebuild();

            Assert.Equal(new[] { "Close", "DisconnectWorkspace" }, Names);
            Assert.Equal("REBUILDING", Workspace("bob").State);
            // Rebuild also flags the in-session interactor that the workspace is being changed.
            Assert.True(_inSession.WorkspaceChangeRequested);
            await StatusPage();
            Assert.Contains("ShowRebuildSuccess", Names);
            // The status page is expected to finish by navigating to the prepare-workspace page.
            Assert.Equal("NavigateToPrepareWorkspaceUseCase", Names.Last());
        }

        [Theory]
        [InlineData(80, 10, "D", 50)]
        [InlineData(80, 100, "C", 175)]
        [InlineData(175, 100, null, 0)]
        public async Task IncreaseVolumeTakesTheNextStepOrStopsAtTheMaximum(int root, int user, string drive, int size)
        {
            await SignIn("carol");
            var workspace = Workspace("carol");
            (workspace.RootVolumeSizeGib, workspace.UserVolumeSizeGib) = (root, user);
            var presenter = Recorded<IncreaseVolumeSizePresenter, IIncreaseVolumeSizePresenterOutput>(
                new IncreaseVolumeSizePresenter(Rec<IIncreaseVolumeSizeRouter>(), _sessions, _services));

            await presenter.BeginUseCase();
            presenter.IncreaseVolumeSize();

            // Both current sizes reach the page as strings, e.g. "80" and "10".
            Assert.Equal(new object[] { $"{root}", $"{user}" }, Args("SetCurrentVolumeSizes"));
            // At the maximum only the current sizes and the maximum UI are shown, and the
            // workspace keeps its sizes and stays AVAILABLE.
            if (drive == null)
            {
                Assert.Equal(new[] { "SetCurrentVolumeSizes", "SetMaximumUserVolumeSizeUi" }, Names);
                Assert.Equal((root, user, "AVAILABLE"), (workspace.RootVolumeSizeGib, workspace.UserVolumeSizeGib, workspace.State));
                return;
            }
            // old is the current size of the drive being grown, e.g. "10" for D in the first case,
            // so SetNewVolumeSize gets ("D", "10", "50").
            var old = $"{(drive == "C" ? root : user)}";
            Assert.Equal(new object[] { drive, old, $"{size}" }, Args("SetNewVolumeSize"));
            // The confirmation page gets the drive as the DriveToIncrease enum member parsed from
            // its letter, not as a string.
            Assert.Equal(new object[] { Enum.Parse<IncreaseVolumeSizePresenter.DriveToIncrease>(drive), old, $"{size}" }, Args("ShowConfirmationPage"));
            Assert.Equal("CloseDialog", Names.Last());
            // The new size is already applied to the record, and the workspace is left UPDATING.
            Assert.Equal((size, "UPDATING"), (drive == "C" ? workspace.RootVolumeSizeGib : workspace.UserVolumeSizeGib, workspace.State));
        }

        [Fact]
        public async Task ChangeComputeTypeSubmitsOnlyAnotherTypeThenStatusPageShowsSuccess()
        {
            await SignIn("bob");
            var presenter = Recorded<ChangeComputeTypePresenter, IChangeComputeTypePresenterOutput>(
                new ChangeComputeTypePresenter(_sessions, _services, Disconnect, _inSession));

            await presenter.BeginUseCase();
            Assert.Equal(new[] { "VALUE", "STANDARD", "PERFORMANCE", "POWER", "POWERPRO" }, (List<string>)Args("SetComputeTypeList")[0]);
            // The second argument is the current type in its short form.
            Assert.Equal("Performance", Args("SetComputeTypeList")[1]);
            Assert.Equal(("Power", "4 vCPU, 16 GiB memory"), (presenter.GetShortComputeType("POWER"), presenter.GetComputeTypeDescription("POWER")));

            // The current type is submitted first and is expected to record nothing. Only the
            // switch to POWER closes the dialog and disconnects, as Names shows.
            presenter.ChangeComputeType("PERFORMANCE");
            presenter.ChangeComputeType("POWER");
            Assert.Equal(new[] { "SetComputeTypeList", "CloseDialog", "DisconnectWorkspace" }, Names);
            Assert.Equal(("POWER", "UPDATING"), (Workspace("bob").ComputeType, Workspace("bob").State));
            Assert.True(_inSession.WorkspaceChangeRequested);
            await StatusPage();
            Assert.Contains("ShowChangeComputeTypeSuccess", Names);
        }

        [Fact]
        public async Task SwitchRunningModeSubmitsOnlyAnotherModeThenPollsUntilApplied()
        {
            await SignIn("carol");
            var presenter = Recorded<SwitchRunningModePresenter, ISwitchRunningModePresenterOutput>(
                new SwitchRunningModePresenter(Rec<ISwitchRunningModeRouter>(), _sessions, _services));
            await presenter.BeginUseCase();
            Assert.Equal(new[] { "ALWAYS_ON", "AUTO_STOP" }, (List<string>)Args("SetRunningModeList")[0]);
            // carol's workspace starts in AUTO_STOP, which the list marks as current.
            Assert.Equal(RunningMode.AUTO_STOP, Args("SetRunningModeList")[1]);

            // Choosing the mode already in place is expected to do nothing. Switching to ALWAYS_ON
            // shows the transition page and closes the dialog.
            presenter.SwitchRunningMode(RunningMode.AUTO_STOP);
            presenter.SwitchRunningMode(RunningMode.ALWAYS_ON);
            Assert.Equal(new[] { "SetRunningModeList", "ShowTransitionPage", "CloseDialog" }, Names);

            var transition = Recorded<SwitchRunningModeTransitionPresenter, ISwitchRunningModeTransitionPresenterOutput>(
                new SwitchRunningModeTransitionPresenter(_sessions, _services) { PollInterval = TimeSpan.Zero });
            // The transition presenter polls until the workspace reports the mode given here, then
            // shows success with the workspace AVAILABLE.
            transition.SetNewRunningMode(RunningMode.ALWAYS_ON);
            await transition.BeginUseCase();
            Assert.Equal("ShowSuccess", Names.Last());
            Assert.Equal(("ALWAYS_ON", "AVAILABLE"), (Workspace("carol").RunningMode, Workspace("carol").State));

            // Puts the mode back through the services directly. A new transition with a
            // five-minute interval is then started and cancelled at once.
            await _services.ModifyRunningModeAsync(_sessions.CurrentSession, RunningMode.AUTO_STOP);
            var cancelled = Recorded<SwitchRunningModeTransitionPresenter, ISwitchRunningModeTransitionPresenterOutput>(
                new SwitchRunningModeTransitionPresenter(_sessions, _services) { PollInterval = TimeSpan.FromMinutes(5) });
            var polling = cancelled.BeginUseCase();
            cancelled.CancelPolling();
            // Awaiting finishes without waiting out the five minutes, and ShowSuccess is still the
            // last recorded call.
            await polling;
            Assert.Equal("ShowSuccess", Names.Last());
        }

        [Fact]
        public async Task WorkspaceInfoJoinsSessionAndBroker()
        {
            await SignIn("bob");
            await Recorded<WorkspaceInfoPresenter, IWorkspaceInfoPresenterOutput>(
                new WorkspaceInfoPresenter(_sessions, _services, _services, new NetworkProbeGateway())).BeginUseCase();

            var info = (WorkspaceInfoDto)Args("SetWorkspaceInfo")[0];
            Assert.Equal(("bob", "SLiad+QWE456", "wsiad", "WSAMZN-BOB01", "ws-f5g6h7j8k", "PERFORMANCE", "AVAILABLE"),
                (info.Username, info.RegCode, info.Region, info.WorkspaceName, info.WorkspaceId, info.ComputeType, info.Status));
            Assert.Equal((StatusColor.Success, "127.0.2.34", Protocols.PCoIP), (info.StatusColor, info.Ip, info.protocol));
        }

        [Fact]
        public async Task EndPoolsSessionEndsTheOpenSessionOnce()
        {
            await SignIn("bob");
            // Marking bob's workspace as a pool and allocating it opens a session that Terminate
            // can end.
            Workspace("bob").ResourceType = ResourceType.WORKSPACE_POOL;
            await _services.AllocateResourceAsync(_sessions.CurrentSession, "ws-f5g6h7j8k");
            var presenter = new TerminateUseCase(_sessions, _services, Disconnect);
            presenter.SetInput(Rec<ITerminateUseCaseOutput>());

            presenter.Terminate();
            Assert.Equal(new[] { "Close", "DisconnectWorkspace" }, Names);
            // The ended session leaves SessionId null on the record.
            Assert.Null(Workspace("bob").SessionId);
            // With no session left open, a second Terminate is refused.
            presenter.Terminate();
            Assert.Equal(LocalizedStrings.SELF_SERVICE_ACTION_REFUSED, Args("ShowErrorWithoutRetry")[0]);
        }

        [Fact]
        public async Task PrepareWorkspaceShowsTheSelfServiceItemsAllowed()
        {
            await SignIn("carol");
            var menu = new MenuInteractor();
            // The presenter is handed the MenuInteractor that fills in menu visibility, so the
            // test can read it afterwards.
            var prepare = Recorded<PrepareWorkspacePresenter, IPrepareWorkspacePresenterOutput>(new PrepareWorkspacePresenter(
                Rec<IPrepareWorkspaceRouter>(), _sessions, _services, new CobrandingInteractor(), new ClientCustomizationCache(), menu));

            await prepare.BeginUseCase();

            var items = new[] { MenuIdentifier.Reboot, MenuIdentifier.Rebuild, MenuIdentifier.ChangeComputeType, MenuIdentifier.SwitchRunningMode,
                MenuIdentifier.IncreaseVolumeSize, MenuIdentifier.EndPoolsSession };
            // For carol, reboot, switch running mode and increase volume are visible. Rebuild,
            // change compute type and end pools session are hidden.
            Assert.Equal(new[] { true, false, false, true, true, false }, items.Select(menu.IsVisible));
        }
    }
}
