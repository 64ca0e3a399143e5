/*
 * Tests the WSP plugin loader when no plugin DLLs can be found, and the video-in protocol plugin
 * when it has no camera back end. ExposedLoader exists only to give the base constructor a
 * recorded main-thread proxy.
 */
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Windows.InSession.Highlander;
using Xunit;

namespace WorkSpacesClient.Tests.Highlander
{
    /// <summary>The WSP plugin loader's policy handling and plugin lookups; plugin DLLs are the workspace's and absent here.</summary>
    public class HighlanderPluginLoaderTests
    {
        [Fact]
        public void PluginsWhoseDllIsAbsentAreNotKeptAndTheSmartCardOneFailsTheLogin()
        {
            var loader = new ExposedLoader();
            // Enabled (1) and disabled (0) entries are both passed in, and neither kind shows up
            // in AvailablePlugins.
            loader.LoadPluginsWithPolicies(new Dictionary<string, int> { { "plugin_clipboard", 1 }, { "plugin_printer", 0 }, { "c_video_in_protocol", 0 }, { "plugin_video_in", 1 } });

            Assert.Empty(loader.AvailablePlugins);
            // The smart-card plugin's load failure surfaces as CouldNotLoadAvailablePlugins
            // instead of being skipped like the others.
            var error = Assert.Throws<WorkspacesClientException>(() => loader.LoadSmartCardPlugin());
            Assert.Equal(ErrorCode.CouldNotLoadAvailablePlugins, error.ErrorCode);
            // Stopping after a failed load must return without throwing.
            loader.StopSmartCardPlugin();
        }

        [Fact]
        public async Task WithoutMediaFoundationTheWebcamPluginListsNoCameraAndRefusesDeviceAndResolution()
        {
            var webcam = new VideoInProtocolPlugin();

            Assert.Empty(await webcam.GetDevices());
            Assert.False(webcam.UseDevice("Integrated Camera"));
            Assert.False(await webcam.AcceptResolution(new DesiredResolution(640, 480)));
            // These calls come after the refusals; the test only requires them to return without
            // throwing.
            webcam.Start();
            webcam.StartCamera();
            webcam.Cleanup();
        }

        private sealed class ExposedLoader : HighlanderPluginLoader
        {
            /// <summary>
            /// The main-thread proxy records its calls and returns default values.
            /// </summary>
            public ExposedLoader()
                : base(Recorder.Create<WorkSpacesClient.Common.InSession.IMainThread>().Proxy)
            {
            }
        }
    }
}
