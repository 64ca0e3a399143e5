using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>Lists the local devices, redirects the chosen ones and follows USB plug-in and removal.</summary>
    public class DesktopDeviceRedirectionPresenter : PresenterBase<IDesktopDeviceRedirectionPresenterOutput>, IDesktopDeviceRedirectionPresenterInput
    {
        private readonly IDesktopDeviceRedirectionGateway _gateway;
        private readonly IUsbDevicesWatcher _usbDevicesWatcher;
        private readonly ISettingsInteractor _settingsInteractor;

        public DesktopDeviceRedirectionPresenter(IDesktopDeviceRedirectionGateway gateway, IUsbDevicesWatcher usbDevicesWatcher,
            ISettingsInteractor settingsInteractor)
        {
            _gateway = gateway;
            _usbDevicesWatcher = usbDevicesWatcher;
            _settingsInteractor = settingsInteractor;
        }

        public override Task BeginUseCase()
        {
            throw new NotImplementedException();
        }

        public Task UpdateDevicesState(List<DeviceRedirectionDTO> deviceList, bool rememberDevicesState)
        {
            throw new NotImplementedException();
        }

        public Task InstallDriver()
        {
            throw new NotImplementedException();
        }
    }
}
