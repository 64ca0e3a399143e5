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
    /// Webcam redirection. The devices are the local webcams the library found (none here: the stand-in has no
    /// capture backend); one device at a time can be attached, which starts its stream.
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
                return _devices.ToArray();
            }
        }

        public Task AttachAsync(IStreamingDevice device)
        {
            _connection.EnsureConnected();
            if (device == null || !_devices.Any(d => d.DeviceID == device.DeviceID))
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

        private void SetStatus(StreamingStatus status)
        {
            if (_currentStatus == status)
            {
                return;
            }

            _currentStatus = status;
            Dcv.Log(LogLevel.Info, "DCV:webcam", "Webcam status {0}", status);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentStatus)));
        }
    }
}
