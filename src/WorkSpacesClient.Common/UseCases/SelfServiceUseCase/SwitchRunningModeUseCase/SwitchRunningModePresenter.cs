/*
 * Looks up the current workspace at begin, remembers its running mode and lists every RunningMode
 * name with that mode marked. Choosing the same mode makes no call. Any other mode is requested
 * through the gateway; on success, the router opens the transition page for it before the dialog
 * closes. Failures reach the view through SelfService.TryAsync.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    /// <summary>Lists the running modes of the current workspace and switches to the one chosen.</summary>
    public class SwitchRunningModePresenter : PresenterBase<ISwitchRunningModePresenterOutput>, ISwitchRunningModePresenterInput
    {
        private readonly ISwitchRunningModeRouter _router;
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        /// <summary>
        /// Null until the lookup succeeds; until then, every mode compares unequal, so a switch is
        /// always attempted.
        /// </summary>
        private RunningMode? _currentRunningMode;

        public SwitchRunningModePresenter(ISwitchRunningModeRouter router, ISessionManager sessionManager, IPerformResourceActionGateway gateway)
        {
            _router = router;
            _sessionManager = sessionManager;
            _gateway = gateway;
        }

        public override async Task BeginUseCase()
        {
            WorkspaceDetailsDto workspace = null;
            if (await SelfService.TryAsync("Running mode lookup",
                    async () => workspace = await _gateway.DescribeWorkspaceDetailsAsync(_sessionManager.CurrentSession), ShowError))
            {
                _currentRunningMode = workspace.RunningMode;
                // The names come from the enum, not from the workspace, so the same list is shown
                // for every workspace.
                Output?.SetRunningModeList(Enum.GetNames<RunningMode>().ToList(), workspace.RunningMode);
            }
        }

        public async void SwitchRunningMode(RunningMode runningMode)
        {
            if (runningMode == _currentRunningMode)
            {
                Log.Info("Running mode {0} is the current one, nothing to switch", runningMode);
                return;
            }
            if (await SelfService.TryAsync("Running mode switch to " + runningMode,
                    () => _gateway.ModifyRunningModeAsync(_sessionManager.CurrentSession, runningMode), ShowError))
            {
                _router.ShowTransitionPage(runningMode);
                Output?.CloseDialog();
            }
        }

        private void ShowError(string message) => Output?.ShowErrorWithoutRetry(message);
    }
}
