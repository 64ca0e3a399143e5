using System.Drawing;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Windows.InSession.Dcv;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    /// <summary>
    /// The adapter's window-free rules. Its session flows (connect, failure mapping, layout, reconnect) talk to the
    /// WPF window manager (IWpfWindowManager: HwndSource, ContentControl), which cannot be implemented or loaded here.
    /// </summary>
    [Collection(DcvHost.Name)]
    public class DcvProtocolAdapterTests
    {
        [Fact]
        public void ScreensAreShiftedSoTheLayoutStartsAtZeroZero()
        {
            // The layout rule uses none of the adapter's dependencies, so all nine are null.
            ITopologyUpdateProtocolAdapter adapter = new WindowsDcvProtocolAdapter(null, null, null, null, null, null, null, null, null);

            var shifted = adapter.AdjustScreenLocationsBasedOnProtocol(new List<Topology>
            {
                new Topology { ScreenArea = new Rectangle(-1920, 200, 1920, 1080) },
                new Topology { ScreenArea = new Rectangle(0, 0, 2560, 1440), IsPrimary = true },
            });

            // The leftmost screen is at X = -1920, so every X moves by +1920. The lowest Y is
            // already 0, so the 200 stays.
            Assert.Equal(new[] { "0,200 1920x1080 False", "1920,0 2560x1440 True" },
                shifted.Select(t => $"{t.ScreenArea.X},{t.ScreenArea.Y} {t.ScreenArea.Width}x{t.ScreenArea.Height} {t.IsPrimary}"));
        }
    }
}
