using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.Services.Metrics
{
    /// <summary>
    /// The client's metrics: each emitted metric is written, with its dimensions, to the log.
    /// </summary>
    public static class Metric
    {
        public static void Emit(Operation operation, MetricName metricName, float value = 1f)
        {
            Log.Info("Metric {0} {1} {2}", operation, metricName, value);
        }

        public static void Emit(Operation operation, MetricResult metricResult = MetricResult.Success,
            params KeyValuePair<Dimension, string>[] extraDimensions)
        {
            var dimensions = string.Join(",", (extraDimensions ?? Array.Empty<KeyValuePair<Dimension, string>>())
                .Select(d => $"{d.Key}={d.Value}"));
            Log.Info("Metric {0} {1} {2}", operation, metricResult, dimensions);
        }

        /// <summary>Why a streaming session ended: the protocol's own reason number, with the protocol library's version.</summary>
        public static void EmitDisconnectMetric(long disconnectReason, string protocolVersion, Protocols protocol)
        {
            Log.Info("Metric Disconnect {0} reason={1} version={2}", protocol, disconnectReason, protocolVersion);
        }
    }
}
