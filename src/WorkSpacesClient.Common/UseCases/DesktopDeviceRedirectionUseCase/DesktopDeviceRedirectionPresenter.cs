/*
 * Drives the device redirection dialog. On start it tells the view which optional controls to show
 * and the saved remember-state value, subscribes to the USB watcher, and fills the device list.
 * Each plug-in or removal and each driver install attempt re-reads the devices from the gateway
 * and repopulates the view. Saving hands the user's choices straight to the gateway, and Dispose
 * stops the watcher and unsubscribes.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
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

        public override async Task BeginUseCase()
        {
            Output?.ShowRememberDevicesStateCheckbox(_gateway.CanRememberDevicesState());
            Output?.ShowDeviceDriverInstallUi(_gateway.CanInstallUsbDriver());
            Output?.SetRememberDevicesStateProperty(_settingsInteractor.GetPeripheralDevicesSettings().RememberStateSettings);
            // Subscribing before Start means a change raised as soon as watching begins is not
            // missed; Dispose undoes both steps.
            _usbDevicesWatcher.DeviceListChanged += RefreshDeviceList;
            _usbDevicesWatcher.Start();
            await RefreshDeviceList().ConfigureAwait(true);
        }

        public async Task UpdateDevicesState(List<DeviceRedirectionDTO> deviceList, bool rememberDevicesState)
        {
            Log.Info($"Saving the redirection of {deviceList.Count} device(s), remember: {rememberDevicesState}");
            await _gateway.UpdateUSBDevicesStatus(deviceList, rememberDevicesState).ConfigureAwait(true);
        }

        public async Task InstallDriver()
        {
            try
            {
                // The gateway's true or false result is only logged. A throwing install is logged
                // and swallowed, so the controls and the list below are still refreshed.
                Log.Info($"USB driver installed: {await _gateway.InstallUsbDriver().ConfigureAwait(true)}");
            }
            catch (Exception e)
            {
                Log.Error($"Unable to install the USB driver: {e.Message}");
            }
            // Asked again after any outcome, so the install controls hide once the gateway no
            // longer offers the driver.
            Output?.ShowDeviceDriverInstallUi(_gateway.CanInstallUsbDriver());
            await RefreshDeviceList().ConfigureAwait(true);
        }

        public override void Dispose()
        {
            _usbDevicesWatcher.Stop();
            _usbDevicesWatcher.DeviceListChanged -= RefreshDeviceList;
            base.Dispose();
        }

        private async Task RefreshDeviceList()
        {
            // ConfigureAwait(true) resumes on the caller's context, so the Output call below runs
            // where the view expects it.
            var devices = await _gateway.GetConnectedUSBDevicesAsync().ConfigureAwait(true);
            // Devices that can report their redirection start with the checkbox set to their
            // actual state; the rest keep whatever DeviceRedirectToRemote the gateway gave them.
            // Example: SupportsIsRedirected true and IsRedirected false shows the device
            // unchecked.
            devices.Where(d => d.SupportsIsRedirected).ToList().ForEach(d => d.DeviceRedirectToRemote = d.IsRedirected);
            Output?.PopulateDeviceList(devices);
        }
    }
}
