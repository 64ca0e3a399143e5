/*
 * Device access behind the redirection presenter: listing connected USB devices, saving
 * redirection choices, and reporting on or performing the USB driver install.
 */
namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    public interface IDesktopDeviceRedirectionGateway
    {
        Task<List<DeviceRedirectionDTO>> GetConnectedUSBDevicesAsync();
        Task UpdateUSBDevicesStatus(List<DeviceRedirectionDTO> deviceList, bool rememberDeviceState);
        bool CanRememberDevicesState();
        bool CanInstallUsbDriver();
        Task<bool> InstallUsbDriver();
    }
}
