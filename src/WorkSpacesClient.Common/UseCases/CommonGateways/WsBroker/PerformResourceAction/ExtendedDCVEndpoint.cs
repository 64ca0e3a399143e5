/*
 * Holds one DCV endpoint from the broker, with lower-case property names matching the broker's
 * fields, and formats it as one line of text.
 */
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.WsBroker.PerformResourceAction
{
    /// <summary>One endpoint the broker offers for a DCV session; the names are the broker's.</summary>
    public class ExtendedDCVEndpoint
    {
        public string hostname { get; set; }

        public ushort port { get; set; }

        /// <summary>
        /// Unlike port, the TCP port is kept as a string.
        /// </summary>
        public string tcpPort { get; set; }

        public string transport { get; set; }

        /// <summary>
        /// The token is left out of ToString, so it never appears in the formatted text.
        /// </summary>
        public string gatewayAuthToken { get; set; }

        public DCVEndpointGatewayType gatewayType { get; set; }

        public DCVEndpointIpVersion ipVersion { get; set; }

        public AdditionalEndpointAttributes additionalEndpointAttributes { get; set; }

        /// <summary>
        /// The null-conditional prints an empty routing path when the additional attributes are
        /// missing, rather than throwing.
        /// </summary>
        public override string ToString() =>
            $"hostname: {hostname}, transport: {transport}, port: {port}, tcpPort: {tcpPort}, gatewayType: {gatewayType}, " +
            $"ipVersion: {ipVersion}, routingPath: {additionalEndpointAttributes?.routingPath}";
    }

    public class AdditionalEndpointAttributes
    {
        public string routingPath { get; set; }
    }
}
