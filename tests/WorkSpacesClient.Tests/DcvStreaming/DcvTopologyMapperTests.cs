/*
 * Checks that DcvTopologyMapper keeps monitor order and positions: the first monitor, at X 1920,
 * stays first and no coordinates are shifted.
 */
using WorkSpacesClient.Windows.InSession.Dcv;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    public class DcvTopologyMapperTests
    {
        [Fact]
        public void TheWorkspaceLayoutBecomesOneTopologyPerMonitorInOrder()
        {
            var topologies = DcvTopologyMapper.MapMonitorsToTopology(new[]
            {
                new DcvWpf.Monitor("0", 2560, 1440, 1920, 0, true),
                new DcvWpf.Monitor("1", 1920, 1080, 0, 360, false),
            });

            Assert.Equal(new[] { "1920,0 2560x1440", "0,360 1920x1080" },
                topologies.Select(t => $"{t.ScreenArea.X},{t.ScreenArea.Y} {t.ScreenArea.Width}x{t.ScreenArea.Height}"));
        }
    }
}
