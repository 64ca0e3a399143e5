/*
 * Shows the saved high-DPI streaming flag to the view and persists any change the user makes.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.StreamingSettingsUseCase
{
    /// <summary>Shows and saves whether the session streams in high-DPI mode.</summary>
    public class StreamingSettingsPresenter : PresenterBase<IStreamingSettingsPresenterOutput>, IStreamingSettingsPresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;

        public StreamingSettingsPresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            // With no output attached, nothing is shown, but the use case still completes at once.
            Output?.SetData(_settingsInteractor.IsHighDpiStreamingMode);
            return Task.CompletedTask;
        }

        public void SetData(bool isHighDpiStreamingMode)
        {
            // Each change from the view is saved immediately; there is no separate apply step.
            _settingsInteractor.SaveHighDpiStreamingMode(isHighDpiStreamingMode);
        }
    }
}
