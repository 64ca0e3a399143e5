/*
 * Declares the calls that show the running mode list with the current mode, close the dialog, and
 * show a localized error with or without a retry.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    public interface ISwitchRunningModePresenterOutput : IPresenterOutputBase
    {
        void SetRunningModeList(List<string> runningModeList, RunningMode currentRunningMode);
        void CloseDialog();
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
    }
}
