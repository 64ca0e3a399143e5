/*
 * Adapts the DCV audio and webcam streaming components to the client's AV plugin interface. Webcam
 * choice is driven by property-change events. A request made while the previous camera is still
 * Ready or Started is parked in _requestedWebcamDeviceName, and the next change that leaves the
 * component Available attaches it. If that fails, the first listed device is used when remembering
 * device state is on. Callers see devices by their numeric DeviceID as invariant-culture text,
 * while removal is detected by DeviceName. Audio-in is switched through the recording mute flag,
 * and the initial audio-in setting is applied once, on the first IsRecordingAvailable change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DcvWpf;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Windows.InSession.Dcv
{
    public class DcvAVPlugin : IAVPlugin
    {
        private IAudioComponent _audio;
        private IStreamingComponent _webcam;
        /// <summary>
        /// Device this plugin last attached; null after a detach. It is compared with the
        /// component's device list by name to spot an unplugged camera.
        /// </summary>
        public IStreamingDevice _attachedWebcam;
        /// <summary>
        /// One-shot flag: true means audio-in should be unmuted the first time recording
        /// availability changes.
        /// </summary>
        private bool _initSetting;
        /// <summary>
        /// Pending webcam name, set by the constructor or by AttachWebcam when the old camera had
        /// not yet stopped; cleared once consumed or satisfied.
        /// </summary>
        private string _requestedWebcamDeviceName;
        private bool _rememberWebcamState;

        public DcvAVPlugin(IAudioComponent audio, IStreamingComponent webcam, string requestedWebcamDeviceName, bool initialAudioInSetting, bool rememberWebcamState)
        {
            _attachedWebcam = null;
            _webcam = webcam ?? throw new ArgumentNullException(nameof(webcam));
            _audio = audio;
            _webcam.PropertyChanged += Webcam_PropertyChanged;
            _audio.PropertyChanged += Audio_PropertyChanged;
            _requestedWebcamDeviceName = requestedWebcamDeviceName;
            _initSetting = initialAudioInSetting;
            _rememberWebcamState = rememberWebcamState;

            Log.Debug("Created AV plugin");
        }

        /// <summary>
        /// The flag is cleared even if EnableAudioIn finds recording unavailable and does nothing,
        /// so the initial setting is tried only once.
        /// </summary>
        private void Audio_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAudioComponent.IsRecordingAvailable) && _initSetting)
            {
                EnableAudioIn();
                _initSetting = false;
            }
        }

        public bool CanRememberDevicesState()
        {
            return true;
        }

        private void Webcam_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log.Debug($"Webcam property changed for {e.PropertyName}");

            DetachWebcamIfDeviceRemoved();

            // Attachment is only attempted when the component reports Available, i.e. no camera is
            // Ready or Started. Without a pending request or an attached device there is nothing
            // to restore.
            if ((_attachedWebcam == null && _requestedWebcamDeviceName == null) ||
                _webcam?.CurrentStatus != StreamingStatus.Available)
            {
                return;
            }

            // The request is consumed before attaching, so a name that matches no device is tried
            // only on this event and then dropped.
            var requestedWebcamDeviceName = _requestedWebcamDeviceName;
            _requestedWebcamDeviceName = null;

            Log.Debug($"\tAttached device = {_attachedWebcam?.DeviceID}, {_attachedWebcam?.DeviceName}");
            Log.Debug($"\tStreaming status = {_webcam?.CurrentStatus}");

            var devicesRequested = _webcam?.Devices
                .Where((device) => device.DeviceName == requestedWebcamDeviceName);

            var attached = false;
            if (devicesRequested.Any())
            {
                Log.Debug($"Attaching requested webcam {requestedWebcamDeviceName} ({devicesRequested.First().DeviceID})");
                attached = SetVideoDevice(devicesRequested.First().DeviceID.ToString(CultureInfo.InvariantCulture));
            }

            // If the requested name matched nothing, or the attach failed, fall back to the first
            // device only when device state is remembered.
            if (!attached && _rememberWebcamState)
            {
                SetVideoDeviceToFirstAvailable();
            }
        }

        /// <summary>
        /// Ids are DeviceID values as invariant-culture strings, the same form SetVideoDevice
        /// parses back. An unavailable feature yields an empty list instead of an exception.
        /// </summary>
        public Task<IEnumerable<PluginDevice>> GetVideoDevices()
        {
            var videoIn = new List<PluginDevice>();

            try
            {
                var webcamDevicesList = _webcam.Devices ?? Enumerable.Empty<IStreamingDevice>();
                Log.Debug("Device list:");
                videoIn = webcamDevicesList.Select((webcamDevice) =>
                {
                    Log.Debug($"\t{webcamDevice.DeviceID}: {webcamDevice.DeviceName}");
                    return new PluginDevice(webcamDevice.DeviceID.ToString(CultureInfo.InvariantCulture), webcamDevice.DeviceName);
                }).ToList();
            }
            catch (FeatureUnavailableException)
            {
                Log.Error("Tried to enumerate video-in devices when the feature is unavailable.");
            }

            return Task.FromResult<IEnumerable<PluginDevice>>(videoIn);
        }

        /// <summary>
        /// Null detaches the current camera. Otherwise deviceId must parse as a uint. Returns true
        /// when the device is already attached, or when it was attached or queued for attaching.
        /// Returns false when no device has that id, or when the component throws one of the two
        /// caught exceptions.
        /// </summary>
        public bool SetVideoDevice(string deviceId)
        {
            try
            {
                // Selecting None
                if (deviceId == null)
                {
                    DetachCurrentWebcam();
                    return true;
                }

                // Request already satisfied
                if (_attachedWebcam != null && _attachedWebcam.DeviceID == uint.Parse(deviceId, CultureInfo.InvariantCulture))
                {
                    return true;
                }

                // Every device whose DeviceID equals the parsed id matches; only the first match
                // is attached.
                var matchingDevices = _webcam?.Devices
                    .Where((device) => device.DeviceID == uint.Parse(deviceId, CultureInfo.InvariantCulture));
                if (matchingDevices.Any())
                {
                    AttachWebcam(matchingDevices.First());
                    return true;
                }
            }
            catch (FeatureUnavailableException)
            {
                Log.Error("Attempted to set video-in device " + deviceId + " when feature is unavailable");
            }
            catch (InvalidOperationException)
            {
                Log.Error("Attempted to set video-in device when the device is already shared");
            }

            return false;
        }

        /// <summary>
        /// Picks the first device in the component's list. Returns false when the list is empty or
        /// when device state is not remembered.
        /// </summary>
        private bool SetVideoDeviceToFirstAvailable()
        {
            var deviceEntry = _webcam?.Devices.FirstOrDefault();
            if (deviceEntry == null || !_rememberWebcamState)
            {
                return false;
            }

            Log.Debug($"Current webcam unavailable. Attaching first available webcam {deviceEntry.DeviceID}: {deviceEntry.DeviceName}");

            AttachWebcam(deviceEntry);
            return true;
        }

        public void UpdateRememberDevicesState(bool persistPeripheralSetting)
        {
            _rememberWebcamState = persistPeripheralSetting;
        }

        public PluginDevice GetAttachedWebcam()
        {
            if (_attachedWebcam == null)
            {
                return null;
            }

            return new PluginDevice(_attachedWebcam.DeviceID.ToString(CultureInfo.InvariantCulture), _attachedWebcam.DeviceName);
        }

        /// <summary>
        /// Presence is checked by DeviceName, not DeviceID. An attached camera whose name is still
        /// listed is kept even if its id changed.
        /// </summary>
        private void DetachWebcamIfDeviceRemoved()
        {
            if (_attachedWebcam == null)
            {
                return;
            }

            if (_webcam?.Devices.Where((device) => device.DeviceName == _attachedWebcam?.DeviceName).Any() == true)
            {
                return;
            }

            DetachCurrentWebcam();

            if (_rememberWebcamState)
            {
                SetVideoDeviceToFirstAvailable();
            }
        }

        /// <summary>
        /// Detaching first is required because only one camera is attached at a time. If the
        /// component still reports Ready or Started afterwards, the name is saved and
        /// Webcam_PropertyChanged attaches it once the status becomes Available.
        /// </summary>
        private void AttachWebcam(IStreamingDevice selectedDevice)
        {
            DetachCurrentWebcam();

            if (WebcamAttached())
            {
                Log.Debug("A webcam is still attached. Saving request until status becomes available...");
                _requestedWebcamDeviceName = selectedDevice.DeviceName;
                return;
            }

            Log.Debug($"Attaching device {selectedDevice.DeviceID}: {selectedDevice.DeviceName}");
            // Blocks the calling thread until the asynchronous attach finishes; the field is
            // updated only after it returns.
            _webcam.AttachAsync(selectedDevice).GetAwaiter().GetResult();

            _attachedWebcam = selectedDevice;
            _requestedWebcamDeviceName = null;
        }

        /// <summary>
        /// Whether a camera is attached is judged by the component status, not by _attachedWebcam.
        /// The field is cleared before Detach is called.
        /// </summary>
        private void DetachCurrentWebcam()
        {
            if (!WebcamAttached())
            {
                Log.Warning("Attempted to detach webcam when none is attached");
                return;
            }

            Log.Debug($"Detaching webcam {_attachedWebcam?.DeviceID}: {_attachedWebcam?.DeviceName}");
            _attachedWebcam = null;
            _webcam.Detach();
        }

        /// <summary>
        /// Ready and Started both count as attached; any other status counts as free.
        /// </summary>
        private bool WebcamAttached()
        {
            return _webcam.CurrentStatus.Equals(StreamingStatus.Ready) || _webcam.CurrentStatus.Equals(StreamingStatus.Started);
        }

        /// <summary>
        /// Modification is allowed while recording is available or already streaming.
        /// </summary>
        public bool SupportsAudioInModification()
        {
            return _audio.IsRecordingAvailable || _audio.RecordingStatus == StreamingStatus.Started;
        }

        /// <summary>
        /// Enabled means available and not muted, so an unavailable recorder always reads as
        /// disabled.
        /// </summary>
        public bool IsAudioInEnabled()
        {
            return _audio.IsRecordingAvailable && !_audio.IsRecordingMuted;
        }

        public void EnableAudioIn()
        {
            if (!_audio.IsRecordingAvailable)
            {
                Log.Info("Audio-in is not available. Ignoring request to enable.");
                return;
            }

            Log.Info("Enabling audio-in");
            _audio.IsRecordingMuted = false;
        }

        public void DisableAudioIn()
        {
            if (!_audio.IsRecordingAvailable)
            {
                Log.Info("Audio-in is not available. Ignoring request to disable.");
                return;
            }

            Log.Info("Disabling audio-in");
            _audio.IsRecordingMuted = true;
        }

        /// <summary>
        /// USB redirection is not offered here: installing throws NotSupportedException, enable and
        /// disable report false, and the device list is empty.
        /// </summary>
        public Task<bool> InstallUsbDriver()
        {
            throw new NotSupportedException();
        }

        public bool CanInstallUsbDriver()
        {
            return false;
        }

        public bool DisableUsbDevice(string deviceName)
        {
            return false;
        }

        public bool EnableUsbDevice(string deviceName)
        {
            return false;
        }

        public IEnumerable<UsbDevice> GetUsbDevices()
        {
            return Enumerable.Empty<UsbDevice>();
        }
    }
}
