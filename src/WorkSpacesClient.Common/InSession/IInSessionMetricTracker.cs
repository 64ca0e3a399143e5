/*
 * Tracks in-session metrics from a protocol's session-metrics adapter and a performance counter,
 * between Start and Stop.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Common.InSession
{
    public interface IInSessionMetricTracker
    {
        void SetAdapter(ISessionMetricsAdapter adapter);

        void SetPerformaceCounter(IPerformanceCounter performanceCounter);

        void Start();

        void Stop();
    }
}
