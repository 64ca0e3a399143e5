/*
 * On start, shows the saved hardware acceleration setting along with a help link. When the view
 * reports a new value, it is saved through the settings interactor at once.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase
{
    /// <summary>Shows and saves whether streaming decodes video in hardware.</summary>
    public class HardwareAccelerationPresenter : PresenterBase<IHardwareAccelerationPresenterOutput>, IHardwareAccelerationPresenterInput
    {
        public const string HelpUrl = "https://docs.example/workspaces/userguide/hardware-acceleration.html";

        private readonly ISettingsInteractor _settingsInteractor;

        public HardwareAccelerationPresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            // Read from the settings on each start, so a reopened view shows the last saved value.
            Output?.SetData(_settingsInteractor.IsHardwareAccelerationEnabled, HelpUrl);
            return Task.CompletedTask;
        }

        public void SetData(bool isHwAccEnabled)
        {
            _settingsInteractor.SaveHardwareAcceleration(isHwAccEnabled);
        }
    }
}
