using System.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.Tracker
{
    /// <summary>Measures the time from sign-in to the first streamed frame.</summary>
    public static class LoginTimeTracker
    {
        private static int _stopped;

        /// <summary>The first streamed frame of this run of the client: logs the time since the client started.</summary>
        public static void Stop()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 1)
            {
                return;
            }

            using var process = Process.GetCurrentProcess();
            Log.Info($"Login time: {(DateTime.Now - process.StartTime).TotalMilliseconds:F0} ms from the client's start to the first streamed frame");
        }
    }
}
