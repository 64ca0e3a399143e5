/*
 * Routes the volume size flow to its confirmation dialog. ShowConfirmationPage asks the
 * DialogService for a ConfirmationPageViewModel paired with a ConfirmationPagePresenter, then
 * fills it with the drive and both sizes.
 */
using WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;

namespace WorkSpacesClient.Windows.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase;

internal class IncreaseVolumeSizeRouter : IIncreaseVolumeSizeRouter
{

    private readonly DialogService _dialogService;

    public IncreaseVolumeSizeRouter(DialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public void ShowConfirmationPage(IncreaseVolumeSizePresenter.DriveToIncrease driveToIncrease, string oldVolumeSizeInGib, string newVolumeSizeInGib)
    {
        // The setup callback receives the new view model and presenter. Only the view model is
        // used, and it passes the drive and both sizes on to SetData.
        _dialogService.ShowDialog<ConfirmationPageViewModel, ConfirmationPagePresenter, IConfirmationPagePresenterInput, IConfirmationPagePresenterOutput>(false, (vm, p) =>
        {
            vm.SetData(driveToIncrease, oldVolumeSizeInGib, newVolumeSizeInGib);
        }, false);
    }
}
