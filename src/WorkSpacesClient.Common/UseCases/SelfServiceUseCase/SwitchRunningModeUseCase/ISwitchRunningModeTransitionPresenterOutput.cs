/*
 * Declares the calls that show the new running mode, show an error or a success, and close the
 * dialog.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    public interface ISwitchRunningModeTransitionPresenterOutput : IPresenterOutputBase
    {
        void SetNewRunningMode(RunningMode runningMode);
        void ShowError();
        void ShowSuccess();
        void CloseDialog();
    }
}
