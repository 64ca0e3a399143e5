using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.HardwareAccelerationUseCase
{
    /// <summary>Shows and saves whether streaming decodes video in hardware.</summary>
    public class HardwareAccelerationPresenter : PresenterBase<IHardwareAccelerationPresenterOutput>, IHardwareAccelerationPresenterInput
    {
        private readonly ISettingsInteractor _settingsInteractor;

        public HardwareAccelerationPresenter(ISettingsInteractor settingsInteractor)
        {
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public void SetData(bool isHwAccEnabled)
        {
            throw new NotImplementedException();
        }
    }
}
