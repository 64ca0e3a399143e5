/*
 * Fills the auto log upload view with the saved setting, a help link and this device's id. It
 * saves the user's toggle back through the settings interactor.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.AutoLogUploadUseCase
{
    /// <summary>Shows and saves whether the client uploads its logs, with the device id the logs are filed under.</summary>
    public class AutoLogUploadPresenter : PresenterBase<IAutoLogUploadPresenterOutput>, IAutoLogUploadPresenterInput
    {
        public const string HelpUrl = "https://docs.example/workspaces/userguide/diagnostic-log-upload.html";

        private readonly ISettingsInteractor _settingsInteractor;
        private readonly IDevice _device;

        public AutoLogUploadPresenter(ISettingsInteractor settingsInteractor, IDevice device)
        {
            _settingsInteractor = settingsInteractor;
            _device = device;
        }

        public override Task BeginUseCase()
        {
            // With no view attached, nothing is shown but the task still completes. The device id
            // is read again on each start.
            Output?.SetAutoLogUploadProperties(_settingsInteractor.IsAutoLogUploadEnabled, HelpUrl, _device.GetDeviceUUID());
            return Task.CompletedTask;
        }

        public void SetAutoLogUpload(bool isAutoLogUploadEnabled)
        {
            // This only saves; the view is not updated, so it keeps what the user toggled.
            _settingsInteractor.SaveAutoLogUpload(isAutoLogUploadEnabled);
        }
    }
}
