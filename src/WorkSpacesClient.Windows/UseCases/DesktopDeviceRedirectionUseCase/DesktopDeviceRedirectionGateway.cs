/*
 * Builds the list of peripherals that can be redirected into a remote session, and applies the
 * user's redirection choices, all through the AV plugin exposed by the protocol manager.
 * GetDevices merges USB devices, video devices and an optional microphone entry into one sorted
 * list. UpdateUSBDevicesStatus records the remember-state flag first, then on a worker thread
 * pushes the chosen video device, USB enable/disable calls and audio-in state to the plugin and
 * saves them. Persisted peripheral settings are loaded once in the constructor and kept in a field
 * that the update path changes and saves back. When no plugin is present, the public members
 * return an empty list or false, or skip the plugin calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    internal class DesktopDeviceRedirectionGateway : IDesktopDeviceRedirectionGateway
    {
        private ProtocolManager _protocolManager;
        private readonly ISettingsInteractor _settingsInteractor;
        /// <summary>
        /// Loaded once at construction, then changed in place by the update methods and passed back
        /// to SavePeripheralDevicesSettings, so this one object is what gets persisted.
        /// </summary>
        private DCVSessionPeripheralSettingsPersistenceEntity _persistedPeripheralSettings;

        public DesktopDeviceRedirectionGateway(ProtocolManager protocolManager, ISettingsInteractor settingsInteractor)
        {
            _protocolManager = protocolManager;
            _settingsInteractor = settingsInteractor;
            _persistedPeripheralSettings = _settingsInteractor.GetPeripheralDevicesSettings();
        }
        public async Task<List<DeviceRedirectionDTO>> GetDevices()
        {
            var avPlugin = _protocolManager.AVPlugin;
            var deviceList = new List<DeviceRedirectionDTO>();

            if (avPlugin == null)
            {
                return deviceList;
            }

            // Video devices are fetched first because the USB loop below also uses them to filter
            // out duplicates.
            var videoDevices = await avPlugin.GetVideoDevices().ConfigureAwait(false);
            var attachedWebcam = avPlugin.GetAttachedWebcam();

            var usbDevices = avPlugin.GetUsbDevices();

            // USB entries are marked Useable only when the plugin reports that no driver still
            // needs installing.
            var canEnableUsbDevices = !avPlugin.CanInstallUsbDriver();

            foreach (var usbDevice in usbDevices)
            {
                // A USB device is dropped when any video device has exactly the same name, so a
                // webcam is listed once, as a video entry. For example, a USB device named "Cam A"
                // is skipped if a video device named "Cam A" exists, whatever their Ids are.
                if (!videoDevices.Any(p => p.Name == usbDevice.Name))
                {
                    var device = new DeviceRedirectionDTO
                    {
                        DeviceFriendlyName = usbDevice.Name,
                        DeviceUniqueID = usbDevice.Id,
                        DeviceType = usbDevice.DeviceType,
                        SupportsIsRedirected = true,
                        IsRedirected = usbDevice.Redirected,
                        Useable = canEnableUsbDevices,
                        Disabled = usbDevice.Disabled,
                        IsHID = usbDevice.IsHID
                    };
                    deviceList.Add(device);
                }
            }

            foreach (var webcam in videoDevices)
            {
                var device = new DeviceRedirectionDTO();

                device.DeviceFriendlyName = webcam.Name;
                device.DeviceUniqueID = webcam.Id;

                device.DeviceType = RedirectedDeviceType.VideoDevice;

                // A webcam is marked for remote redirection only when both its name and its Id
                // equal those of the attached webcam.
                if (attachedWebcam?.Name == device.DeviceFriendlyName && attachedWebcam.Id == device.DeviceUniqueID)
                {
                    device.DeviceRedirectToRemote = true;
                }
                else
                {
                    device.DeviceRedirectToRemote = false;
                }

                device.Useable = true;
                deviceList.Add(device);
            }

            // The microphone entry is built here with a fixed name and id, not read from a device
            // list. It is added only when the plugin allows audio-in to be changed, and its
            // redirected state mirrors the plugin's current audio-in flag.
            if (avPlugin.SupportsAudioInModification())
            {
                var microphone = new DeviceRedirectionDTO();

                microphone.DeviceFriendlyName = "Microphone";
                microphone.DeviceUniqueID = "100";
                microphone.DeviceType = RedirectedDeviceType.AudioIn;
                microphone.Useable = true;
                microphone.SupportsIsRedirected = true;
                microphone.IsRedirected = avPlugin.IsAudioInEnabled();

                deviceList.Add(microphone);
            }

            // Entries are grouped by the numeric order of RedirectedDeviceType and then sorted by
            // name within each type.
            return deviceList.OrderBy(c => c.DeviceType)
                .ThenBy(c => c.DeviceFriendlyName)
                .ToList();
        }

        public Task<List<DeviceRedirectionDTO>> GetConnectedUSBDevicesAsync()
        {
            // Task.Run moves the whole enumeration, including the synchronous plugin calls, off
            // the caller's thread.
            return Task.Run(GetDevices);
        }

        public async Task UpdateUSBDevicesStatus(List<DeviceRedirectionDTO> deviceList, bool rememberDeviceState)
        {
            Log.Debug("Changing USB Device Redirection Status and settings Begin ");
            // The flag must be set before the redirect update runs, because the update and
            // UpdatePeripheralDevicesSettings read it to decide which video and audio state to
            // persist.
            UpdateRememberDevicesStateSettingInternal(rememberDeviceState);

            await Task.Run(() => UpdateUSBDeviceRedirectStatusInternal(deviceList)).ConfigureAwait(false);
            
            Log.Debug("Changing USB Device Redirection Status and settings End");
        }

        /// <summary>
        /// When remembering is off, the saved audio/video state is reset to defaults (microphone
        /// on, no video device) instead of the user's choices.
        /// </summary>
        private void UpdatePeripheralDevicesSettings(DCVSessionPeripheralSettingsPersistenceEntity peripheralSettings)
        {
            if (!_persistedPeripheralSettings.RememberStateSettings)
            {
                peripheralSettings.AudioInSettings.Enabled = true;
                peripheralSettings.AudioInSettings.DeviceName = "Microphone";
                peripheralSettings.VideoInSettings.Enabled = false;
                peripheralSettings.VideoInSettings.DeviceName = "";
            }

            // The only caller passes _persistedPeripheralSettings itself, so on that path these
            // assignments leave the object unchanged, and the save stores whatever the update or
            // the reset above produced.
            _persistedPeripheralSettings.AudioInSettings = peripheralSettings.AudioInSettings;
            _persistedPeripheralSettings.VideoInSettings = peripheralSettings.VideoInSettings;
            _settingsInteractor.SavePeripheralDevicesSettings(_persistedPeripheralSettings);
        }

        private void UpdateRememberDevicesStateSettingInternal(bool rememberDevicesState)
        {
            var avPlugin = _protocolManager.AVPlugin;

            // The field is set even without a plugin, so the flag is kept in memory for a later
            // save.
            _persistedPeripheralSettings.RememberStateSettings = rememberDevicesState;

            if (avPlugin == null)
            {
                return;
            }

            avPlugin.UpdateRememberDevicesState(_persistedPeripheralSettings.RememberStateSettings);
        }

        private void UpdateUSBDeviceRedirectStatusInternal(List<DeviceRedirectionDTO> deviceList)
        {
            var avPlugin = _protocolManager.AVPlugin;

            if(avPlugin == null)
            {
                return;
            }

            // Only the first video entry flagged DeviceRedirectToRemote is used. When there is
            // none, SetVideoDevice receives null.
            var redirectedVideoDevice = deviceList.FirstOrDefault(device => device.DeviceRedirectToRemote && device.DeviceType == RedirectedDeviceType.VideoDevice);

            avPlugin.SetVideoDevice(redirectedVideoDevice?.DeviceUniqueID);

            // The video choice is persisted only when remembering is on. Otherwise the saved video
            // state is cleared.
            if (redirectedVideoDevice != null && _persistedPeripheralSettings.RememberStateSettings)
            {
                _persistedPeripheralSettings.VideoInSettings.Enabled = true;
                _persistedPeripheralSettings.VideoInSettings.DeviceName = redirectedVideoDevice.DeviceFriendlyName;
            }
            else
            {
                _persistedPeripheralSettings.VideoInSettings.Enabled = false;
                _persistedPeripheralSettings.VideoInSettings.DeviceName = "";
            }

            // Every entry that is neither video nor audio-in is explicitly enabled or disabled, so
            // unchecked devices are disabled rather than left as they were. This loop reads
            // DeviceRedirectToRemote, not IsRedirected.
            foreach (var usbDevice in deviceList.Where(c => c.DeviceType != RedirectedDeviceType.VideoDevice && c.DeviceType != RedirectedDeviceType.AudioIn))
            {
                if (usbDevice.DeviceRedirectToRemote)
                {
                    avPlugin.EnableUsbDevice(usbDevice.DeviceUniqueID);
                }
                else
                {
                    avPlugin.DisableUsbDevice(usbDevice.DeviceUniqueID);
                }
            }

            var audioInDevice = deviceList.Where(c => c.DeviceType == RedirectedDeviceType.AudioIn).FirstOrDefault();

            // With no audio-in entry in the list, audio-in is not changed here, although
            // UpdatePeripheralDevicesSettings may still reset the saved state to defaults.
            if (audioInDevice != null)
            {
                if (audioInDevice.DeviceRedirectToRemote)
                {
                    avPlugin.EnableAudioIn();
                }
                else
                {
                    avPlugin.DisableAudioIn();
                }

                _persistedPeripheralSettings.AudioInSettings.Enabled = audioInDevice.DeviceRedirectToRemote;
                _persistedPeripheralSettings.AudioInSettings.DeviceName = audioInDevice.DeviceFriendlyName;
            }
            // Saving runs last, after all plugin calls have been made.
            UpdatePeripheralDevicesSettings(_persistedPeripheralSettings);
        }

        public bool CanRememberDevicesState()
        {
            var avPlugin = _protocolManager.AVPlugin;

            if (avPlugin == null)
            {
                return false;
            }

            return avPlugin.CanRememberDevicesState();
        }

        public bool CanInstallUsbDriver()
        {
            var avPlugin = _protocolManager.AVPlugin;

            if (avPlugin == null)
            {
                return false;
            }

            return avPlugin.CanInstallUsbDriver();
        }

        public async Task<bool> InstallUsbDriver()
        {
            var avPlugin = _protocolManager.AVPlugin;

            if (avPlugin == null)
            {
                // Awaiting Task.FromResult(false) simply yields false.
                return await Task.FromResult(false);
            }

            return await avPlugin.InstallUsbDriver();
        }
    }
}
