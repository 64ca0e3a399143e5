/*
 * Session figures for the in-session metrics: latencies, round-trip time, topology size, frames
 * per second.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface ISessionMetricsAdapter
    {
        bool IsSsigCompleted(out long latency);

        bool IsStreaming(out long latency);

        long RoundTripTimeLatency();

        long GetToplogySize();

        long GetFPS();
    }
}
