/*
 * Declares the single call that asks to switch the workspace to a given RunningMode.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    public interface ISwitchRunningModePresenterInput : IPresenterInputBase
    {
        void SwitchRunningMode(RunningMode runningMode);
    }
}
