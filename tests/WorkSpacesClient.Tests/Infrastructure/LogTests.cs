using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using Xunit;

namespace WorkSpacesClient.Tests.Infrastructure
{
    /// <summary>The log folder is the process's: the tests that set it run one at a time.</summary>
    [Collection("Log")]
    public class LogTests
    {
        [Fact]
        public void LinesAreWrittenToTheLogFolder()
        {
            using var device = new TestDevice();
            var folder = Path.Combine(device.AppDataFolder, "logs");
            // Points the process-wide log at this test's own folder.
            Log.Initialize(folder);

            // The {ex} placeholder takes the argument, giving "Unable to display username denied".
            Log.Warning("Unable to display username {ex}", "denied");

            var text = File.ReadAllText(Log.LogFilePath);
            Assert.StartsWith(folder, Log.LogFilePath);
            Assert.Contains("[WARN]", text);
            Assert.Contains("Unable to display username denied", text);
        }
    }
}
