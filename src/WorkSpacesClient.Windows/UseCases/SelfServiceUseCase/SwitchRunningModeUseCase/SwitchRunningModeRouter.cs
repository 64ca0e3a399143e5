/*
 * Opens the running-mode transition dialog for a chosen RunningMode. The injected DialogService
 * builds the transition view model and presenter pair, and an initialization callback passes the
 * new mode to both.
 */
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase;
using WorkSpacesClient.Windows.Infrastructure;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.SwitchRunningModeUseCase
{
    class SwitchRunningModeRouter : ISwitchRunningModeRouter
    {
        readonly DialogService _dialogService;

        public SwitchRunningModeRouter(DialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void ShowTransitionPage(RunningMode newRunningMode)
        {
            _dialogService.ShowDialog<
                SwitchRunningModeTransitionViewModel,
                SwitchRunningModeTransitionPresenter,
                ISwitchRunningModeTransitionPresenterInput,
                ISwitchRunningModeTransitionPresenterOutput>(false,
                (vm, p) =>
                {
                    // The same mode goes to the view model and to the presenter, so the displayed
                    // dialog and the logic behind it start from one value.
                    vm.SetNewRunningMode(newRunningMode);
                    p.SetNewRunningMode(newRunningMode);
                }, false);
        }


    }
}
