// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): the session the in-process host serves.
namespace DcvWpf
{
    internal sealed class DcvConnection : IDcvConnection
    {
        /// <summary>How long the workspace keeps a session whose client dropped (the server's reconnect policy).</summary>
        internal const int ReconnectTimeoutSeconds = 1200;

        /// <summary>How long a session without input stays open (the server's idle policy).</summary>
        internal const int IdleTimeoutSeconds = 3600;

        /// <summary>How long before that idle closure the session warns the client.</summary>
        internal const int IdleWarningSeconds = 300;

        private readonly object _sync = new object();
        private readonly CustomComponent[] _customComponents;
        private bool _isConnected;
        private Timer _idleTimer;
        private DateTime _idleClosureUtc;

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
                _idleTimer = new Timer(_ => IdleCheck());
            }

            InputReceived();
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
                _idleTimer.Dispose();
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

        /// <summary>The network side dropped the link: the client's watchdog gives up on the session.</summary>
        internal void DropLink()
        {
            Close(DisconnectionReason.WatchdogTimeout);
        }

        /// <summary>Input from the client: the idle clock starts again and a pending warning is withdrawn.</summary>
        internal void InputReceived()
        {
            lock (_sync)
            {
                if (!_isConnected)
                {
                    return;
                }

                _idleClosureUtc = DateTime.UtcNow.AddSeconds(IdleTimeoutSeconds);
                _idleTimer.Change(TimeSpan.FromSeconds(IdleTimeoutSeconds - IdleWarningSeconds), Timeout.InfiniteTimeSpan);
            }

            Info.ClosureTimeIdleWarningUTC = null;
        }

        /// <summary>Near the idle limit the session tells when it will close; at the limit it closes.</summary>
        private void IdleCheck()
        {
            DateTime closure;
            TimeSpan remaining;
            lock (_sync)
            {
                if (!_isConnected)
                {
                    return;
                }

                closure = _idleClosureUtc;
                remaining = closure - DateTime.UtcNow;
                if (remaining > TimeSpan.Zero)
                {
                    var warning = TimeSpan.FromSeconds(IdleWarningSeconds);
                    _idleTimer.Change(remaining > warning ? remaining - warning : remaining, Timeout.InfiniteTimeSpan);
                }
            }

            if (remaining <= TimeSpan.Zero)
            {
                Close(DisconnectionReason.IdleClientClosed);
            }
            else if (remaining <= TimeSpan.FromSeconds(IdleWarningSeconds))
            {
                Info.ClosureTimeIdleWarningUTC = closure;
            }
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
