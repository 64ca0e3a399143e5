/*
 * Declares the calls that show the current root and user volume sizes, the drive to grow with its
 * old and new size, the maximum-user-volume view, dialog closing, and localized errors with or
 * without a retry.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.SelfServiceUseCase.IncreaseVolumeSizeUseCase
{
    public interface IIncreaseVolumeSizePresenterOutput : IPresenterOutputBase
    {
        void SetCurrentVolumeSizes(string currentRootVolumeSize, string currentUserVolumeSize);
        void SetNewVolumeSize(string driveToIncrease, string oldVolumeSizeInGib, string newVolumeSizeInGib);
        void SetMaximumUserVolumeSizeUi();
        void CloseDialog();
        void ShowErrorWithoutRetry(string localizedMessage);
        void ShowErrorWithRetry(string localizedMessage);
    }
}
