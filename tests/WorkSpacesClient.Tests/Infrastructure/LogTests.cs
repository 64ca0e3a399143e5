using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using Xunit;

namespace WorkSpacesClient.Tests.Infrastructure
{
    public class LogTests
    {
        [Fact]
        public void NamedHolesTakeTheArgumentsInOrder()
        {
            Assert.Equal("Probe host:QUIC does not exist",
                Log.Format("Probe {Target}:{Transport} does not exist", "host", "QUIC"));
        }

        [Fact]
        public void PositionalHolesKeepTheirFormat()
        {
            Assert.Equal("Cursor: X:7 Y:0012", Log.Format("Cursor: X:{0} Y:{1:0000}", 7, 12));
        }

        [Fact]
        public void AnArgumentNoHoleTakesFollowsTheMessage()
        {
            var ex = new InvalidOperationException("boom");
            Assert.Equal("Error occurred while stopping IPC server " + ex, Log.Format("Error occurred while stopping IPC server", ex));
            Assert.Equal("failed (x: 1) " + ex, Log.Format("failed ({0}: {1})", "x", 1, ex));
        }

        [Fact]
        public void AMessageWithoutArgumentsIsWrittenAsItIs()
        {
            Assert.Equal("json {\"a\": 1}", Log.Format("json {\"a\": 1}"));
        }

        [Fact]
        public void LinesAreWrittenToTheLogFolder()
        {
            using var device = new TestDevice();
            var folder = Path.Combine(device.AppDataFolder, "logs");
            Log.Initialize(folder);

            Log.Warning("Unable to display username {ex}", "denied");

            var text = File.ReadAllText(Log.LogFilePath);
            Assert.StartsWith(folder, Log.LogFilePath);
            Assert.Contains("[WARN]", text);
            Assert.Contains("Unable to display username denied", text);
        }
    }
}
