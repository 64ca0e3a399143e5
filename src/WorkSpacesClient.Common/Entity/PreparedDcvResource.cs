using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A DCV session the broker has allocated, ready to stream.</summary>
    public class PreparedDcvResource
    {
        public string SessionId { get; set; }

        public string AuthBlob { get; set; }

        public string GatewayToken { get; set; }

        public DcvResourceType ResourceType { get; set; }

        public string DcvTcpGatewayHost { get; set; }

        public string DcvQuicGatewayHost { get; set; }

        public string DCVTcpGatewayPath { get; set; }

        public ushort? TcpPort { get; set; }

        public ushort? QuicPort { get; set; }

        public List<ExtendedDCVEndpoint> ExtendedDCVEndpoints { get; set; } = new List<ExtendedDCVEndpoint>();

        public DcvTransportType DCVTransportType { get; set; }

        public DcvRendererType DCVRendererType { get; set; }

        public DcvDecoderType DCVDecoderType { get; set; }

        /// <summary>The capture API the DCV client should record the microphone with; null leaves the client's choice.</summary>
        public string DCVMicrophoneSource { get; set; }

        public ProxySettings ProxySettings { get; set; }
    }
}
