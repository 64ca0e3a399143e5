/*
 * Emits streaming metrics from a timer: Start runs Sample at once and then every minute, and Stop
 * disposes the timer. Each run reports SSIG and streaming latency once, when the adapter first
 * says they are done. Every sample reports round-trip time, frames per second and topology size,
 * plus private bytes and processor time when a counter is set. A sample with no adapter emits
 * nothing.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Services.Metrics;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>While a session streams, samples the protocol's and the process's figures once a minute and emits them as metrics.</summary>
    public class InSessionMetricTracker : IInSessionMetricTracker
    {
        private static readonly TimeSpan SamplePeriod = TimeSpan.FromMinutes(1);

        private readonly object _lock = new object();
        private ISessionMetricsAdapter _adapter;
        private IPerformanceCounter _performanceCounter;
        private Timer _timer;
        private bool _ssigReported;
        private bool _streamingReported;

        public void SetAdapter(ISessionMetricsAdapter adapter)
        {
            _adapter = adapter;
        }

        public void SetPerformaceCounter(IPerformanceCounter performanceCounter)
        {
            _performanceCounter = performanceCounter;
        }

        public void Start()
        {
            lock (_lock)
            {
                // A repeated Start keeps the running timer and its reported flags.
                if (_timer != null)
                {
                    return;
                }

                Log.Debug("In-session metric tracker started");
                // Cleared so that each new Start reports both one-time latencies again.
                _ssigReported = false;
                _streamingReported = false;
                // A due time of zero fires the first sample right away on a thread-pool thread.
                _timer = new Timer(_ => Sample(), null, TimeSpan.Zero, SamplePeriod);
            }
        }

        /// <summary>
        /// Stop does nothing when already stopped; a later Start creates a fresh timer.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_timer == null)
                {
                    return;
                }

                _timer.Dispose();
                _timer = null;
                Log.Debug("In-session metric tracker stopped");
            }
        }

        private void Sample()
        {
            // Read once into a local, so a SetAdapter call during the sample cannot swap adapters
            // halfway through.
            var adapter = _adapter;
            if (adapter == null)
            {
                return;
            }

            try
            {
                // Until the adapter returns true, this is asked again each minute.
                if (!_ssigReported && adapter.IsSsigCompleted(out var ssigLatency))
                {
                    _ssigReported = true;
                    Metric.Emit(Operation.StreamingMetricSuffix, MetricName.SsigLatency, ssigLatency);
                }

                if (!_streamingReported && adapter.IsStreaming(out var streamingLatency))
                {
                    _streamingReported = true;
                    Metric.Emit(Operation.StreamingMetricSuffix, MetricName.StreamingLatency, streamingLatency);
                }

                Metric.Emit(Operation.StreamingMetricSuffix, MetricName.RoundTripTime, adapter.RoundTripTimeLatency());
                Metric.Emit(Operation.StreamingMetricSuffix, MetricName.FramesPerSecond, adapter.GetFPS());
                Metric.Emit(Operation.StreamingMetricSuffix, MetricName.TopologySize, adapter.GetToplogySize());

                var counter = _performanceCounter;
                if (counter != null)
                {
                    Metric.Emit(Operation.StreamingMetricSuffix, MetricName.PrivateBytes, counter.PrivateByte);
                    Metric.Emit(Operation.StreamingMetricSuffix, MetricName.ProcessorTime, counter.ProcessorTime);
                }
            }
            catch (Exception e)
            {
                // Any exception skips the rest of this sample but not later ones; the timer keeps
                // running.
                Log.Warning($"In-session metric sample failed: {e.Message}");
            }
        }
    }
}
