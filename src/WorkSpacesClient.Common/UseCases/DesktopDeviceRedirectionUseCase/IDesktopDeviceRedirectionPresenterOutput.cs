/*
 * What the redirection presenter drives in the view: the device list, the remember-state checkbox
 * and its value, and the driver-install controls.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    public interface IDesktopDeviceRedirectionPresenterOutput : IPresenterOutputBase
    {
        void PopulateDeviceList(List<DeviceRedirectionDTO> deviceList);
        void SetRememberDevicesStateProperty(bool rememberDevicesState);
        void ShowRememberDevicesStateCheckbox(bool shouldShow);
        void ShowDeviceDriverInstallUi(bool shouldShow);
    }
}
