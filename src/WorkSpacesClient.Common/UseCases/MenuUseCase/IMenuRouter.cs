/*
 * Navigation targets a clicked menu item can lead to. MenuPresenter maps most menu identifiers to
 * one of these calls; the in-session items go to the menu action interfaces instead.
 */
namespace WorkSpacesClient.Common.UseCases.MenuUseCase
{
    public interface IMenuRouter
    {
        void NavigateToRegisterUseCase();
        void NavigateToProxySettingsUseCase();
        void NavigateToHardwareAccelerationUseCase();
        void NavigateToChangeLanguageUseCase();
        void SendFeedback();
        void OpenUserGuidePage();
        void ShowRegistrationManagementDialog();
        void NavigateToSwitchRunningModeUseCase();
        void NavigateToIncreaseVolumeSizeUseCase();
        void NavigateToDeviceRedirectionUseCase(ActionContext actionContext);
        void ShowAboutWorkspaceDialog();
        void ShowChangeComputeTypeDialog();
        void QuitWorkspace();
        void NavigateToHealthCheckUseCase();
        void NavigateToRebootUseCase();
        void NavigateToRebuildUseCase();
        /// <summary>
        /// MenuPresenter passes true from Quit, when a pool session must end before the app closes,
        /// and false from the End session item.
        /// </summary>
        void NavigateToEndPoolsSessionUseCase(bool shouldQuitApplication);
        void NavigateToWorkspaceInfoUseCase();
        void NavigateToStreamingSettingsUseCase();
        void NavigateToAutoLogUploadUseCase();
        void NavigateToKeySettingsUseCase();
        void FileTransferPage();
    }
}
