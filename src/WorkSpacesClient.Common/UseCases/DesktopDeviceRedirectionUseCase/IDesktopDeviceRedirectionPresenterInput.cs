/*
 * What the redirection view calls back: saving device choices together with the remember flag, and
 * installing the USB driver.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    public interface IDesktopDeviceRedirectionPresenterInput : IPresenterInputBase
    {
        Task UpdateDevicesState(List<DeviceRedirectionDTO> deviceList, bool rememberDevicesState);
        Task InstallDriver();
    }
}
