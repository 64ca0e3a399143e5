/*
 * Polls the current workspace until its state stops changing. It then compares the running mode
 * the workspace settled in with the mode given earlier through SetNewRunningMode and shows success
 * or error. SetNewRunningMode must be called before BeginUseCase, or the comparison uses the
 * enum's default value. CancelPolling and Dispose stop the loop through one shared cancellation
 * source.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    /// <summary>Waits until the workspace runs in its new mode and reports the outcome.</summary>
    public class SwitchRunningModeTransitionPresenter : PresenterBase<ISwitchRunningModeTransitionPresenterOutput>, ISwitchRunningModeTransitionPresenterInput
    {
        private readonly ISessionManager _sessionManager;
        private readonly IPerformResourceActionGateway _gateway;
        /// <summary>
        /// One source serves the whole life of the presenter; once it is cancelled, any later loop
        /// ends at its first delay.
        /// </summary>
        private readonly CancellationTokenSource _polling = new CancellationTokenSource();
        private RunningMode _runningMode;

        public SwitchRunningModeTransitionPresenter(ISessionManager sessionManager, IPerformResourceActionGateway gateway)
        {
            _sessionManager = sessionManager;
            _gateway = gateway;
        }

        /// <summary>
        /// At the default of five seconds, a state that keeps changing for a minute costs about
        /// twelve waits, plus the first read.
        /// </summary>
        internal TimeSpan PollInterval { get; set; } = TimeSpan.FromSeconds(5);

        public void SetNewRunningMode(RunningMode runningMode)
        {
            _runningMode = runningMode;
        }

        public override async Task BeginUseCase()
        {
            try
            {
                var workspace = await _gateway.DescribeWorkspaceDetailsAsync(_sessionManager.CurrentSession);
                // The first read happens without a delay, so a workspace that has already settled
                // is reported at once.
                while (workspace.State.IsChanging())
                {
                    await Task.Delay(PollInterval, _polling.Token);
                    workspace = await _gateway.DescribeWorkspaceDetailsAsync(_sessionManager.CurrentSession);
                }
                Log.Info("Workspace {0} runs {1}", workspace.State, workspace.RunningMode);
                if (workspace.RunningMode == _runningMode)
                {
                    Output?.ShowSuccess();
                }
                else
                {
                    Output?.ShowError();
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends quietly; neither success nor error is shown.
                Log.Info("Running mode polling cancelled");
            }
            catch (Exception ex)
            {
                Log.Error("Running mode polling failed: {0}", ex.Message);
                // A failed read is reported the same way as a running mode that does not match.
                Output?.ShowError();
            }
        }

        public void CancelPolling()
        {
            _polling.Cancel();
        }

        public override void Dispose()
        {
            _polling.Cancel();
            base.Dispose();
        }
    }
}
