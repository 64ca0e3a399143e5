// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the session's audio (microphone redirection).
using System.ComponentModel;

namespace DcvWpf
{
    public enum StreamingStatus
    {
        Available,
        Ready,
        Started
    }

    public interface IAudioComponent : INotifyPropertyChanged
    {
        bool IsRecordingAvailable { get; }

        bool IsRecordingMuted { get; set; }

        StreamingStatus RecordingStatus { get; }
    }

    /// <summary>
    /// The workspace accepts audio-in once the session streams; recording starts when unmuted and stops when muted.
    /// </summary>
    internal sealed class AudioComponent : IAudioComponent
    {
        private readonly DcvConnection _connection;
        private bool _isRecordingAvailable;
        private bool _isRecordingMuted = true;

        internal AudioComponent(DcvConnection connection)
        {
            _connection = connection;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsRecordingAvailable => _isRecordingAvailable;

        public StreamingStatus RecordingStatus => _isRecordingMuted || !_isRecordingAvailable
            ? StreamingStatus.Available
            : StreamingStatus.Started;

        public bool IsRecordingMuted
        {
            get => _isRecordingMuted;
            set
            {
                _connection.EnsureConnected();
                if (!_isRecordingAvailable)
                {
                    throw new FeatureUnavailableException("Audio-in is not available.");
                }

                if (_isRecordingMuted == value)
                {
                    return;
                }

                _isRecordingMuted = value;
                Dcv.Log(LogLevel.Info, "DCV:audio", "Microphone {0}", value ? "muted" : "unmuted");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordingMuted)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecordingStatus)));
            }
        }

        internal void SetAvailable(bool available)
        {
            if (_isRecordingAvailable == available)
            {
                return;
            }

            var wasRecording = RecordingStatus;
            _isRecordingAvailable = available;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecordingAvailable)));
            if (RecordingStatus != wasRecording)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RecordingStatus)));
            }
        }
    }
}
