// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): what a connection is opened with.
namespace DcvWpf
{
    public enum TransportType
    {
        WebSocket,
        Quic
    }

    [Flags]
    public enum QuicAlpnVersions
    {
        None = 0,
        QUICv1 = 1
    }

    public enum RendererType
    {
        Auto,
        Software,
        Hardware
    }

    public enum VideoDecoderType
    {
        Auto,
        Software
    }

    public enum ApplicationMode
    {
        NativeWindow
    }

    public enum RenderingMode
    {
        Displaying
    }

    public struct DcvConfiguration
    {
        public string Host;
        public uint Port;
        public uint WebPort;
        public string WebUrlPath;
        public Proxy Proxy;
        public string AuthToken;
        public string SessionID;
        public string ClientExtensionData;
        public TransportType Transport;
        public QuicAlpnVersions EnabledQuicAlpnVersions;
        public RendererType RendererType;
        public VideoDecoderType PreferredH264DecoderType;
        public string PreferredMicrophoneSource;
        public int ConnectionBlockRetryAttempts;
        public CustomComponent[] customComponents;
        public ApplicationMode Mode;
        public Scaling ImageScaling;
        public RenderingMode RenderingMode;
        public bool EnableOSScreenshotBlock;
        public bool RedirectSmartcards;
        public bool EnablePrinterRedirection;
        public Dictionary<string, string> ConnectionMetadata;

        public DcvConfiguration(string host, uint port, uint webPort, Proxy proxy, string webUrlPath)
        {
            this = default;
            Host = host;
            Port = port;
            WebPort = webPort;
            Proxy = proxy;
            WebUrlPath = webUrlPath;
            customComponents = Array.Empty<CustomComponent>();
        }
    }
}
