// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the session's monitors and where they are rendered.
using System.ComponentModel;

namespace DcvWpf
{
    public enum DisplayStreamingStatus
    {
        Stopped,
        Started
    }

    /// <summary>
    /// The remote monitor layout. A requested layout is applied as asked (the in-process workspace takes any layout)
    /// and streaming starts once a layout is set; the rendering containers are the client's windows' content hosts.
    /// </summary>
    public sealed class DisplayComponent : INotifyPropertyChanged
    {
        private readonly DcvConnection _connection;
        private MonitorsLayout _currentLayout;
        private DisplayStreamingStatus _streamingStatus = DisplayStreamingStatus.Stopped;
        private object[] _renderingContainers = Array.Empty<object>();

        internal DisplayComponent(DcvConnection connection, Scaling imageScaling)
        {
            _connection = connection;
            ImageScaling = imageScaling ?? new Scaling(ScalingMode.Fit);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MonitorsLayout CurrentLayout => _currentLayout;

        public DisplayStreamingStatus StreamingStatus => _streamingStatus;

        public Scaling ImageScaling { get; set; }

        internal IReadOnlyList<object> RenderingContainers => _renderingContainers;

        public Task RequestNewLayoutAsync(MonitorsLayout layout)
        {
            if (layout == null || layout.Monitors.Length == 0)
            {
                return Task.FromException(new ArgumentException("A layout needs at least one monitor.", nameof(layout)));
            }

            if (!_connection.IsConnected)
            {
                return Task.FromException(new FeatureUnavailableException("The connection is closed."));
            }

            Dcv.Log(LogLevel.Info, "DCV:display", "New layout requested: {0}", layout);
            _currentLayout = layout;
            OnPropertyChanged(nameof(CurrentLayout));

            if (_streamingStatus != DisplayStreamingStatus.Started)
            {
                _streamingStatus = DisplayStreamingStatus.Started;
                OnPropertyChanged(nameof(StreamingStatus));
                _connection.StreamingStarted();
            }

            return Task.CompletedTask;
        }

        public void SyncRenderingContainers(object[] containers)
        {
            _renderingContainers = containers ?? Array.Empty<object>();
            Dcv.Log(LogLevel.Debug, "DCV:display", "{0} rendering containers for {1} monitors",
                _renderingContainers.Length, _currentLayout?.Monitors.Length ?? 0);
        }

        internal void Stop()
        {
            if (_streamingStatus == DisplayStreamingStatus.Stopped)
            {
                return;
            }

            _streamingStatus = DisplayStreamingStatus.Stopped;
            OnPropertyChanged(nameof(StreamingStatus));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
