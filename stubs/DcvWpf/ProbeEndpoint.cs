// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): an endpoint to probe for reachability.
namespace DcvWpf
{
    public sealed record ProbeEndpoint(string Target, TransportType Transport);
}
