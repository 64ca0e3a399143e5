// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): what a session reports about itself.
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DcvWpf
{
    public enum TimezoneRedirectionFeatureStatus
    {
        Disabled,
        Enabled,
        MismatchForEnabled
    }

    public sealed class Statistic
    {
        public long Latency { get; internal set; }

        public long ConnectToFirstFrameDuration { get; internal set; }

        public int? FPS { get; internal set; }
    }

    public sealed class ConnectionInfo : INotifyPropertyChanged
    {
        private readonly Stopwatch _sinceConnected = new Stopwatch();
        private DateTime? _closureTimeIdleWarningUtc;
        private TimezoneRedirectionFeatureStatus _timezoneRedirectionFeatureStatus = TimezoneRedirectionFeatureStatus.Enabled;

        internal ConnectionInfo(TransportType transportType)
        {
            TransportType = transportType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TransportType TransportType { get; }

        public string ServerExtensionData { get; internal set; }

        public Statistic Statistic { get; } = new Statistic();

        public DateTime? ClosureTimeIdleWarningUTC
        {
            get => _closureTimeIdleWarningUtc;
            internal set => Set(ref _closureTimeIdleWarningUtc, value);
        }

        public TimezoneRedirectionFeatureStatus TimezoneRedirectionFeatureStatus
        {
            get => _timezoneRedirectionFeatureStatus;
            set => Set(ref _timezoneRedirectionFeatureStatus, value);
        }

        internal void StartClock() => _sinceConnected.Restart();

        internal void FirstFrameShown()
        {
            if (Statistic.ConnectToFirstFrameDuration == 0)
            {
                Statistic.ConnectToFirstFrameDuration = _sinceConnected.ElapsedMilliseconds;
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
