using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Windows.InSession.Highlander;
using Xunit;

namespace WorkSpacesClient.Tests.Highlander
{
    /// <summary>The WSP plugin loader's policy handling and plugin lookups; plugin DLLs are the workspace's and absent here.</summary>
    public class HighlanderPluginLoaderTests
    {
        [Theory]
        [InlineData("plugin_smart_card", "smart_card")]
        [InlineData("c_audio_in_protocol", "c_audio_in_protocol")]
        public void PolicyNamesLoseOnlyThePluginPrefix(string policy, string plugin)
        {
            Assert.Equal(plugin, new ExposedLoader().PluginName(policy));
        }

        [Fact]
        public void EveryPolicyNamesItsPluginsChannelAndDll()
        {
            var loader = new ExposedLoader();
            var byDll = MessageConstant.PluginsPolicyNameToPluginIdMap.ToDictionary(p => loader.PluginName(p.Key), p => (PluginType)p.Value);

            Assert.Equal(PluginType.AudioIn, byDll["audio_in"]);
            Assert.Equal(PluginType.SmartCard, byDll["smart_card"]);
            Assert.Equal(PluginType.VideoIn, byDll["video_in"]);
            Assert.Equal(PluginType.Usb, byDll["usb"]);
            Assert.Equal(new[] { "audio_in", "clipboard", "mmr", "printer", "smart_card", "timezone", "usb", "video_in" }, byDll.Keys.OrderBy(k => k));
            Assert.True(loader.WaitsToBeStarted("smart_card"));
            Assert.False(loader.WaitsToBeStarted("clipboard"));
        }

        [Fact]
        public void TheUsbChannelBuildsTheUsbPluginTheUsbRemoterLookupFinds()
        {
            var loader = new ExposedLoader();
            var usb = new PluginSummary((int)PluginType.Usb, "usb").ConstructDetails();
            var clipboard = new PluginSummary((int)PluginType.Clipboard, "clipboard").ConstructDetails();
            loader.AvailablePlugins.Add(clipboard);
            loader.AvailablePlugins.Add(usb);

            Assert.Equal(PluginType.Usb, PluginType.USBRemoter);
            Assert.IsType<UsbPlugin>(usb);
            Assert.IsNotType<UsbPlugin>(clipboard);
            Assert.Same(usb, loader.USBRemoterPlugin);
        }

        [Fact]
        public void PluginsWhoseDllIsAbsentAreNotKeptAndTheSmartCardOneFailsTheLogin()
        {
            var loader = new ExposedLoader();
            loader.LoadPluginsWithPolicies(new Dictionary<string, int> { { "plugin_clipboard", 1 }, { "plugin_printer", 0 }, { "c_video_in_protocol", 0 }, { "plugin_video_in", 1 } });

            Assert.Empty(loader.AvailablePlugins);
            var error = Assert.Throws<WorkspacesClientException>(() => loader.LoadSmartCardPlugin());
            Assert.Equal(ErrorCode.CouldNotLoadAvailablePlugins, error.ErrorCode);
            loader.StopSmartCardPlugin();
        }

        [Fact]
        public async Task WithoutMediaFoundationTheWebcamPluginListsNoCameraAndRefusesDeviceAndResolution()
        {
            var webcam = new VideoInProtocolPlugin();

            Assert.Empty(await webcam.GetDevices());
            Assert.False(webcam.UseDevice("Integrated Camera"));
            Assert.False(await webcam.AcceptResolution(new DesiredResolution(640, 480)));
            webcam.Start();
            webcam.StartCamera();
            webcam.Cleanup();
        }

        private sealed class ExposedLoader : HighlanderPluginLoader
        {
            public ExposedLoader()
                : base(Recorder.Create<WorkSpacesClient.Common.InSession.IMainThread>().Proxy)
            {
            }

            public string PluginName(string policy) => GetPluginNameFromPolicyName(policy);

            public bool WaitsToBeStarted(string plugin) => ShouldPluginAutoStart.Contains(plugin);
        }
    }
}
