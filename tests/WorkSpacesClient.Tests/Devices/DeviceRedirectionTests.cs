using DcvWpf;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Tests.DcvStreaming;
using WorkSpacesClient.Tests.MenuSettings;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using Xunit;
using Recorder = WorkSpacesClient.Tests.Highlander.Recorder;

namespace WorkSpacesClient.Tests.Devices
{
    // The dialog's view model is WPF-typed and the PCoIP/WSP adapters need a WPF window manager, so the presenter is
    // read through a recording output, over the real gateway with DCV's AV plugin or a USB plugin like theirs.
    [Collection(DcvHost.Name)]
    public sealed class DeviceRedirectionTests : IDisposable
    {
        private readonly TestDevice _device = new TestDevice();
        private List<DeviceRedirectionDTO> _shown;
        private Func<Task> _usbChanged;
        private Recorder _output, _watcher;

        public void Dispose() => _device.Dispose();

        private string[] Shown => _shown.Select(d => $"{d.DeviceType} {d.DeviceFriendlyName} {(d.DeviceRedirectToRemote ? "Remote" : "Local")}{(d.Useable ? "" : " unusable")}").ToArray();

        private DesktopDeviceRedirectionPresenter Presenter(IAVPlugin plugin)
        {
            var protocol = new ProtocolManager();
            protocol.SetProtocol(Recorder.Create<IProtocolAdapter>((n, _) => n == "get_AVPlugin" ? plugin : null).Proxy);
            IDesktopDeviceRedirectionPresenterOutput output;
            (output, _output) = Recorder.Create<IDesktopDeviceRedirectionPresenterOutput>((n, a) =>
            {
                _shown = n == "PopulateDeviceList" ? (List<DeviceRedirectionDTO>)a[0] : _shown;
                return null;
            });
            IUsbDevicesWatcher watcher;
            (watcher, _watcher) = Recorder.Create<IUsbDevicesWatcher>((n, a) =>
            {
                _usbChanged = n.StartsWith("add_") ? (Func<Task>)a[0] : n.StartsWith("remove_") ? null : _usbChanged;
                return null;
            });
            var presenter = new DesktopDeviceRedirectionPresenter(new DesktopDeviceRedirectionGateway(protocol, Settings.For(_device)), watcher, Settings.For(_device));
            presenter.SetInput(output);
            return presenter;
        }

        private static DeviceRedirectionDTO Saved(DeviceRedirectionDTO d, bool remote) =>
            new DeviceRedirectionDTO { DeviceFriendlyName = d.DeviceFriendlyName, DeviceUniqueID = d.DeviceUniqueID, DeviceType = d.DeviceType, DeviceRedirectToRemote = remote };

        [Fact]
        public async Task DcvWebcamsAndMicrophoneAreListedOneWebcamGoesRemoteAndTheStateIsRemembered()
        {
            var connection = DcvHost.Connect();
            try
            {
                ((WebcamComponent)connection.Webcam).Plug(2, "USB camera");
                ((WebcamComponent)connection.Webcam).Plug(1, "Front camera");
                var plugin = new DcvAVPlugin(connection.Audio, connection.Webcam, null, true, false);
                DcvHost.StartStreaming(connection);
                var presenter = Presenter(plugin);

                await presenter.BeginUseCase();

                Assert.Equal(new[] { "ShowRememberDevicesStateCheckbox(True)", "ShowDeviceDriverInstallUi(False)", "SetRememberDevicesStateProperty(False)" }, _output.Calls.Take(3));
                Assert.Equal(new[] { "VideoDevice Front camera Local", "VideoDevice USB camera Local", "AudioIn Microphone Remote" }, Shown);
                Assert.Equal("Start()", _watcher.Calls.Last());

                await presenter.UpdateDevicesState(_shown.Select(d => Saved(d, d.DeviceType == RedirectedDeviceType.VideoDevice)).ToList(), true);
                await _usbChanged();

                Assert.Equal("Front camera", plugin.GetAttachedWebcam().Name);
                Assert.Equal(new[] { "VideoDevice Front camera Remote", "VideoDevice USB camera Local", "AudioIn Microphone Local" }, Shown);
                var remembered = Settings.For(_device).GetPeripheralDevicesSettings();
                Assert.Equal((true, true, "Front camera", false), (remembered.RememberStateSettings, remembered.VideoInSettings.Enabled, remembered.VideoInSettings.DeviceName, remembered.AudioInSettings.Enabled));

                presenter.Dispose();
                Assert.Contains("Stop()", _watcher.Calls);
                Assert.Null(_usbChanged);
            }
            finally
            {
                DcvHost.Disconnect(connection);
            }
        }

        [Fact]
        public async Task ARedirectedUsbDeviceShowsRemoteSavingKeepsItAndDevicesSwitchAfterTheDriverIsInstalled()
        {
            var plugin = new UsbPlugin
            {
                Devices = { new UsbDevice("Keyboard", "3", "k", "0"), new UsbDevice("Disk", "0x08", "d", "redirected"), new UsbDevice("Camera", "14", "c", "0") }
            };
            var presenter = Presenter(plugin);

            await presenter.BeginUseCase();
            Assert.Equal(new[] { "Camera Camera Local unusable", "Storage Disk Remote unusable", "Other Keyboard Local unusable" }, Shown);
            Assert.True(_shown.Single(d => d.DeviceFriendlyName == "Keyboard").IsHID);

            await presenter.InstallDriver();
            Assert.Equal("ShowDeviceDriverInstallUi(False)", _output.Named("ShowDeviceDriverInstallUi").Last());
            await presenter.UpdateDevicesState(_shown.Select(d => Saved(d, d.DeviceRedirectToRemote)).ToList(), false);
            await _usbChanged();
            Assert.Equal(new[] { "Camera Camera Local", "Storage Disk Remote", "Other Keyboard Local" }, Shown);

            await presenter.UpdateDevicesState(_shown.Select(d => Saved(d, d.DeviceFriendlyName != "Disk")).ToList(), false);
            await _usbChanged();
            Assert.Equal(new[] { "Camera Camera Remote", "Storage Disk Local", "Other Keyboard Remote" }, Shown);
        }

        private sealed class UsbPlugin : IAVPlugin
        {
            public List<UsbDevice> Devices { get; } = new List<UsbDevice>();
            private bool _driverInstalled;

            public Task<IEnumerable<PluginDevice>> GetVideoDevices() => Task.FromResult(Enumerable.Empty<PluginDevice>());
            public bool SetVideoDevice(string deviceId) => true;
            public IEnumerable<UsbDevice> GetUsbDevices() => Devices;
            public bool EnableUsbDevice(string deviceId) => Redirect(deviceId, true);
            public bool DisableUsbDevice(string deviceId) => Redirect(deviceId, false);
            public bool CanInstallUsbDriver() => !_driverInstalled;
            public Task<bool> InstallUsbDriver() => Task.FromResult(_driverInstalled = true);

            private bool Redirect(string id, bool redirected) =>
                Devices.SingleOrDefault(d => d.Id == id && _driverInstalled) is { } device && (device.Redirected = redirected) == redirected;
        }
    }
}
