using System.Diagnostics;

namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>Counts the frames a protocol renders and keeps its latest topology, for the in-session metrics.</summary>
    public class ProtocolMetricsCalculator
    {
        private readonly object _sync = new object();
        private readonly Stopwatch _sinceLastCalculation = Stopwatch.StartNew();
        private long _frames;
        private List<Topology> _latestTopology = new List<Topology>();

        public List<Topology> LatestTopology
        {
            get
            {
                lock (_sync)
                {
                    return _latestTopology;
                }
            }
            set
            {
                lock (_sync)
                {
                    _latestTopology = value ?? new List<Topology>();
                }
            }
        }

        /// <summary>The number of pixels of all the session's screens.</summary>
        public long TopologiesSize => LatestTopology.Sum(t => (long)t.ScreenArea.Width * t.ScreenArea.Height);

        public void NewFrameRefresh(int displayIndex)
        {
            Interlocked.Increment(ref _frames);
        }

        /// <summary>The frames per second rendered since the previous calculation.</summary>
        public long CalculateFPS()
        {
            lock (_sync)
            {
                var frames = Interlocked.Exchange(ref _frames, 0);
                var seconds = _sinceLastCalculation.Elapsed.TotalSeconds;
                _sinceLastCalculation.Restart();
                return seconds > 0 ? (long)Math.Round(frames / seconds) : 0;
            }
        }
    }
}
