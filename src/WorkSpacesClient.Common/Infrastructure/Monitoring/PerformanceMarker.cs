/*
 * Measures time from construction to the first Dispose with a Stopwatch and reports it through the
 * log at debug level.
 */
using System.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.Infrastructure.Monitoring
{
    /// <summary>Times the block it wraps (in a using) and logs the duration under its name.</summary>
    public sealed class PerformanceMarker : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _stopwatch;
        /// <summary>
        /// Stops a second Dispose from logging a second duration.
        /// </summary>
        private bool _disposed;

        public PerformanceMarker(string name)
        {
            _name = name;
            _stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _stopwatch.Stop();
            // Log writes nothing until Log.Initialize sets a file path; with no arguments the text
            // is written unchanged, so braces in the name are not read as holes.
            Log.Debug($"Performance {_name}: {_stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
