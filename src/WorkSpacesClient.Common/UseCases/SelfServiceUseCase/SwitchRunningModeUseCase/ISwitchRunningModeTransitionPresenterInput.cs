/*
 * Declares the single call that cancels polling during a running mode switch.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    public interface ISwitchRunningModeTransitionPresenterInput : IPresenterInputBase
    {
        void CancelPolling();
    }
}
