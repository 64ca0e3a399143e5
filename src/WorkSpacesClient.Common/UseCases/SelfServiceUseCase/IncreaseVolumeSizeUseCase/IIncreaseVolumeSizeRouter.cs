/*
 * Declares the navigation to the confirmation page, given the drive that was increased and its old
 * and new sizes in GiB as text.
 */
namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    public interface IIncreaseVolumeSizeRouter
    {
        void ShowConfirmationPage(IncreaseVolumeSizePresenter.DriveToIncrease driveToIncrease, string oldVolumeSizeInGib, string newVolumeSizeInGib);
    }
}
