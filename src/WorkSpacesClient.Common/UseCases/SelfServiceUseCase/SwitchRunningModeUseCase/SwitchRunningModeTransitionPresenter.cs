using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    /// <summary>Waits until the workspace runs in its new mode and reports the outcome.</summary>
    public class SwitchRunningModeTransitionPresenter : PresenterBase<ISwitchRunningModeTransitionPresenterOutput>, ISwitchRunningModeTransitionPresenterInput
    {
        public void SetNewRunningMode(RunningMode runningMode)
        {
            throw new NotImplementedException();
        }

        public void CancelPolling()
        {
            throw new NotImplementedException();
        }
    }
}
