/*
 * Declares the navigation to the transition page for the running mode being switched to.
 */
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    public interface ISwitchRunningModeRouter
    {
        void ShowTransitionPage(RunningMode newRunningMode);
    }
}
