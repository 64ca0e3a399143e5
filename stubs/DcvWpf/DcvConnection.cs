// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the session the in-process host serves.
namespace DcvWpf
{
    internal sealed class DcvConnection : IDcvConnection
    {
        /// <summary>How long the workspace keeps a session whose client dropped (the server's reconnect policy).</summary>
        internal const int ReconnectTimeoutSeconds = 1200;

        private readonly object _sync = new object();
        private readonly CustomComponent[] _customComponents;
        private bool _isConnected;

        internal DcvConnection(DcvConfiguration configuration)
        {
            ClientExtensionData = configuration.ClientExtensionData;
            _customComponents = configuration.customComponents ?? Array.Empty<CustomComponent>();
            Info = new ConnectionInfo(configuration.Transport);
            Display = new DisplayComponent(this, configuration.ImageScaling);
            Input = new InputComponent(this);
            Audio = new AudioComponent(this);
            Webcam = new WebcamComponent(this);
            FileStorage = new LocalFileStorage(this, configuration.SessionID);
        }

        public event EventHandler<DisconnectEventArgs> Disconnected;

        public bool IsConnected
        {
            get
            {
                lock (_sync)
                {
                    return _isConnected;
                }
            }
        }

        public string ClientExtensionData { get; }

        public ConnectionInfo Info { get; }

        public DisplayComponent Display { get; }

        public InputComponent Input { get; }

        public IAudioComponent Audio { get; }

        public IStreamingComponent Webcam { get; }

        public IFileStorageComponent FileStorage { get; }

        public Task DisconnectAsync()
        {
            Close(DisconnectionReason.UserRequested);
            return Task.CompletedTask;
        }

        internal void Open()
        {
            lock (_sync)
            {
                _isConnected = true;
            }

            Info.StartClock();
            Info.ServerExtensionData = "{\"reconnectInfo\":{\"reconnectEnabled\":true,\"reconnectTimeout\":" +
                ReconnectTimeoutSeconds + ",\"reconnectToken\":\"" + Guid.NewGuid().ToString("N") + "\"}}";
            ((LocalFileStorage)FileStorage).SetAvailable(true);
            foreach (var component in _customComponents)
            {
                component.Open();
            }
        }

        internal void Close(DisconnectionReason reason)
        {
            lock (_sync)
            {
                if (!_isConnected)
                {
                    return;
                }
                _isConnected = false;
            }

            Display.Stop();
            ((AudioComponent)Audio).SetAvailable(false);
            ((LocalFileStorage)FileStorage).SetAvailable(false);
            foreach (var component in _customComponents)
            {
                component.Close();
            }

            Dcv.Released(this);
            Dcv.Log(LogLevel.Info, "DCV:connection", "Disconnected ({0})", reason);
            Disconnected?.Invoke(this, new DisconnectEventArgs(reason));
        }

        /// <summary>The first frame is shown: the session's audio channel is up.</summary>
        internal void StreamingStarted()
        {
            Info.FirstFrameShown();
            ((AudioComponent)Audio).SetAvailable(true);
            ((WebcamComponent)Webcam).ChannelUp();
        }

        internal void EnsureConnected()
        {
            if (!IsConnected)
            {
                throw new FeatureUnavailableException("The connection is closed.");
            }
        }
    }
}
