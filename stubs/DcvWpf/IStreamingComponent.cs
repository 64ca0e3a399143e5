// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): redirection of a local streaming device (webcam).
using System.ComponentModel;

namespace DcvWpf
{
    public interface IStreamingDevice
    {
        uint DeviceID { get; }

        string DeviceName { get; }
    }

    public interface IStreamingComponent : INotifyPropertyChanged
    {
        StreamingStatus CurrentStatus { get; }

        IEnumerable<IStreamingDevice> Devices { get; }

        Task AttachAsync(IStreamingDevice device);

        void Detach();
    }

    /// <summary>
    /// Webcam redirection. The devices are the local webcams the library found: the stand-in has no capture backend,
    /// so webcams are plugged in and out through Plug/Unplug (as the hardware would). The channel comes up with the
    /// first frame; one device at a time can be attached, which starts its stream.
    /// </summary>
    internal sealed class WebcamComponent : IStreamingComponent
    {
        private readonly DcvConnection _connection;
        private readonly List<IStreamingDevice> _devices = new List<IStreamingDevice>();
        private StreamingStatus _currentStatus = StreamingStatus.Available;
        private IStreamingDevice _attached;

        internal WebcamComponent(DcvConnection connection)
        {
            _connection = connection;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public StreamingStatus CurrentStatus => _currentStatus;

        public IEnumerable<IStreamingDevice> Devices
        {
            get
            {
                _connection.EnsureConnected();
                lock (_devices)
                {
                    return _devices.ToArray();
                }
            }
        }

        public Task AttachAsync(IStreamingDevice device)
        {
            _connection.EnsureConnected();
            if (device == null || !Devices.Any(d => d.DeviceID == device.DeviceID))
            {
                return Task.FromException(new ArgumentException("Unknown device.", nameof(device)));
            }

            if (_attached != null)
            {
                return Task.FromException(new InvalidOperationException("A device is already shared."));
            }

            _attached = device;
            SetStatus(StreamingStatus.Ready);
            SetStatus(StreamingStatus.Started);
            return Task.CompletedTask;
        }

        public void Detach()
        {
            _connection.EnsureConnected();
            if (_attached == null)
            {
                return;
            }

            _attached = null;
            SetStatus(StreamingStatus.Available);
        }

        internal void Plug(uint deviceId, string deviceName)
        {
            lock (_devices)
            {
                _devices.RemoveAll(d => d.DeviceID == deviceId);
                _devices.Add(new StreamingDevice(deviceId, deviceName));
            }
            Dcv.Log(LogLevel.Info, "DCV:webcam", "Webcam {0} ({1}) plugged in", deviceName, deviceId);
            OnPropertyChanged(nameof(Devices));
        }

        /// <summary>The list change is reported first; a removed device still shared afterwards stops streaming.</summary>
        internal void Unplug(uint deviceId)
        {
            lock (_devices)
            {
                if (_devices.RemoveAll(d => d.DeviceID == deviceId) == 0)
                {
                    return;
                }
            }
            Dcv.Log(LogLevel.Info, "DCV:webcam", "Webcam {0} unplugged", deviceId);
            OnPropertyChanged(nameof(Devices));
            if (_attached?.DeviceID == deviceId)
            {
                _attached = null;
                SetStatus(StreamingStatus.Available);
            }
        }

        internal void ChannelUp() => OnPropertyChanged(nameof(Devices));

        private void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void SetStatus(StreamingStatus status)
        {
            if (_currentStatus == status)
            {
                return;
            }

            _currentStatus = status;
            Dcv.Log(LogLevel.Info, "DCV:webcam", "Webcam status {0}", status);
            OnPropertyChanged(nameof(CurrentStatus));
        }

        private sealed record StreamingDevice(uint DeviceID, string DeviceName) : IStreamingDevice;
    }
}
