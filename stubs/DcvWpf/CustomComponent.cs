// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): a custom virtual channel carried by a connection.
namespace DcvWpf
{
    public sealed record ChannelName(string Namespace, string Name)
    {
        public override string ToString() => $"{Namespace}:{Name}";
    }

    public sealed class CustomComponentConfiguration
    {
        public bool AutoConnect { get; set; }
    }

    /// <summary>
    /// A named channel between client and workspace. It opens when a connection that carries it is established
    /// (if AutoConnect), closes when that connection ends, and hands on each message the workspace sends on it.
    /// </summary>
    public sealed class CustomComponent
    {
        private readonly object _sync = new object();
        private bool _isOpen;

        public CustomComponent(ChannelName channelName, CustomComponentConfiguration configuration)
        {
            ChannelName = channelName ?? throw new ArgumentNullException(nameof(channelName));
            Configuration = configuration ?? new CustomComponentConfiguration();
        }

        public event Action<byte[]> MessageReceived;

        public event Action Opened;

        public event Action Closed;

        internal ChannelName ChannelName { get; }

        internal CustomComponentConfiguration Configuration { get; }

        internal bool IsOpen
        {
            get
            {
                lock (_sync)
                {
                    return _isOpen;
                }
            }
        }

        internal void Open()
        {
            lock (_sync)
            {
                if (_isOpen || !Configuration.AutoConnect)
                {
                    return;
                }
                _isOpen = true;
            }

            Dcv.Log(LogLevel.Info, "DCV:extensions-extension", "Virtual channel {0} connected", ChannelName);
            Opened?.Invoke();
        }

        internal void Close()
        {
            lock (_sync)
            {
                if (!_isOpen)
                {
                    return;
                }
                _isOpen = false;
            }

            Dcv.Log(LogLevel.Info, "DCV:extensions-extension", "Virtual channel {0} disconnected", ChannelName);
            Closed?.Invoke();
        }

        internal void Deliver(byte[] message)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException($"Channel {ChannelName} is not open.");
            }

            MessageReceived?.Invoke(message);
        }

        public override string ToString() => ChannelName.ToString();
    }
}
