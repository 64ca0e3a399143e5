/*
 * Tests the desktop device-redirection presenter by recording what it sends to its output and to a
 * USB watcher. Presenter(...) builds a ProtocolManager whose adapter returns the given AV plugin
 * for its AVPlugin getter. It also keeps the list last passed to PopulateDeviceList in _shown and
 * the handler subscribed on the watcher in _changed. Save edits the shown DTOs, submits them
 * through UpdateDevicesState and then runs the watcher handler so the presenter fills the list
 * again. One test uses a DCV connection with two webcams plugged in; the other uses UsbPlugin,
 * whose redirection fails until the driver is installed.
 */
using DcvWpf;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase;
using WorkSpacesClient.Tests.DcvStreaming;
using WorkSpacesClient.Tests.MenuSettings;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase;
using Xunit;

namespace WorkSpacesClient.Tests.Devices;

// The view model and PCoIP/WSP adapters are WPF-typed.
[Collection(DcvHost.Name)]
public sealed class DeviceRedirectionTests : IDisposable
{
    /// <summary>
    /// Settings.For(_device) reads and writes through this device; it is disposed with the test
    /// class.
    /// </summary>
    private readonly TestDevice _device = new TestDevice();
    /// <summary>
    /// Save changes these same DTO objects in place before handing them back to the presenter.
    /// </summary>
    private List<DeviceRedirectionDTO> _shown;
    /// <summary>
    /// Set when the presenter subscribes to the watcher and cleared when it unsubscribes, which the
    /// first test checks after Dispose.
    /// </summary>
    private Func<Task> _changed;
    /// <summary>
    /// Both recorders keep every call in order, so tests can assert on the sequence of output and
    /// watcher calls.
    /// </summary>
    private Recorder _output, _watcher;
    private DesktopDeviceRedirectionPresenter _presenter;

    public void Dispose() => _device.Dispose();

    /// <summary>
    /// Each DTO becomes "type name Remote|Local", with " unusable" appended when Useable is false,
    /// e.g. "VideoDevice USB camera Local".
    /// </summary>
    private string[] Shown => _shown.Select(d => $"{d.DeviceType} {d.DeviceFriendlyName} {(d.DeviceRedirectToRemote ? "Remote" : "Local")}{(d.Useable ? "" : " unusable")}").ToArray();

    private DesktopDeviceRedirectionPresenter Presenter(IAVPlugin plugin)
    {
        var protocol = new ProtocolManager();
        // The adapter proxy answers only the AVPlugin getter; every other member returns null.
        protocol.SetProtocol(Recorder.Create<IProtocolAdapter>((n, _) => n == "get_AVPlugin" ? plugin : null).Proxy);
        (var output, _output) = Recorder.Create<IDesktopDeviceRedirectionPresenterOutput>((n, a) => _shown = n == "PopulateDeviceList" ? (List<DeviceRedirectionDTO>)a[0] : _shown);
        (var watcher, _watcher) = Recorder.Create<IUsbDevicesWatcher>((n, a) => _changed = n.StartsWith("add_") ? (Func<Task>)a[0] : n.StartsWith("remove_") ? null : _changed);
        _presenter = new DesktopDeviceRedirectionPresenter(new DesktopDeviceRedirectionGateway(protocol, Settings.For(_device)), watcher, Settings.For(_device));
        // Set before BeginUseCase so the output calls made during it reach the recorder.
        _presenter.SetInput(output);
        return _presenter;
    }

    private async Task Save(Func<DeviceRedirectionDTO, bool> remote, bool remember)
    {
        _shown.ForEach(d => d.DeviceRedirectToRemote = remote(d));
        await _presenter.UpdateDevicesState(_shown, remember);
        // Runs the handler the presenter registered, as the watcher would on a device change; the
        // assertions then read the list that this call leads the presenter to show.
        await _changed();
    }

    [Fact]
    public async Task DcvWebcamsAndMicAreListedOneWebcamGoesRemoteAndIsRemembered()
    {
        // Disconnected in the finally block, so a failed assertion still releases the connection.
        var connection = DcvHost.Connect();
        try
        {
            ((WebcamComponent)connection.Webcam).Plug(2, "USB camera");
            ((WebcamComponent)connection.Webcam).Plug(1, "Front camera");
            var plugin = new DcvAVPlugin(connection.Audio, connection.Webcam, null, true, false);
            DcvHost.StartStreaming(connection);
            var presenter = Presenter(plugin);

            await presenter.BeginUseCase();
            // The first three output calls show the remember checkbox, hide the driver-install UI
            // and set remember to false.
            Assert.Equal(new[] { "ShowRememberDevicesStateCheckbox(True)", "ShowDeviceDriverInstallUi(False)", "SetRememberDevicesStateProperty(False)" }, _output.Calls.Take(3).Select(c => c.ToString()));
            Assert.Equal(new[] { "VideoDevice Front camera Local", "VideoDevice USB camera Local", "AudioIn Microphone Remote" }, Shown);

            // Every VideoDevice is asked to go remote with remember on, yet the next assertion
            // expects only Front camera Remote and the microphone now Local.
            await Save(d => d.DeviceType == RedirectedDeviceType.VideoDevice, true);
            Assert.Equal(new[] { "VideoDevice Front camera Remote", "VideoDevice USB camera Local", "AudioIn Microphone Local" }, Shown);
            var saved = Settings.For(_device).GetPeripheralDevicesSettings();
            // The saved settings hold remember true, video-in enabled on "Front camera", and
            // audio-in disabled.
            Assert.Equal((true, true, "Front camera", false), (saved.RememberStateSettings, saved.VideoInSettings.Enabled, saved.VideoInSettings.DeviceName, saved.AudioInSettings.Enabled));

            // Disposing the presenter must start-then-stop the watcher and unsubscribe its
            // handler.
            presenter.Dispose();
            Assert.Equal(new[] { "Start()", "Stop()" }, _watcher.Calls.Select(c => c.ToString()).Where(c => c.EndsWith("()")));
            Assert.Null(_changed);
        }
        finally
        {
            DcvHost.Disconnect(connection);
        }
    }

    [Fact]
    public async Task RedirectedUsbDeviceShowsRemoteSavingKeepsItAndDevicesSwitchOnceTheDriverIsIn()
    {
        // Only the Disk is built already "redirected"; before the driver is installed, every
        // device is listed as unusable.
        var presenter = Presenter(new UsbPlugin(new UsbDevice("Keyboard", "3", "k", "0"), new UsbDevice("Disk", "0x08", "d", "redirected"), new UsbDevice("Camera", "14", "c", "0")));

        await presenter.BeginUseCase();
        Assert.Equal(new[] { "Camera Camera Local unusable", "Storage Disk Remote unusable", "Other Keyboard Local unusable" }, Shown);

        // After the install, the last driver-install UI call hides it.
        await presenter.InstallDriver();
        Assert.Equal("ShowDeviceDriverInstallUi(False)", _output.Named("ShowDeviceDriverInstallUi").Last());
        // Saving each device's current choice keeps the Disk remote, and the "unusable" marks are
        // gone because UsbPlugin.Redirect now succeeds.
        await Save(d => d.DeviceRedirectToRemote, false);
        Assert.Equal(new[] { "Camera Camera Local", "Storage Disk Remote", "Other Keyboard Local" }, Shown);

        // Inverts the choice: every device except the Disk goes remote.
        await Save(d => d.DeviceFriendlyName != "Disk", false);
        Assert.Equal(new[] { "Camera Camera Remote", "Storage Disk Local", "Other Keyboard Remote" }, Shown);
    }

    /// <summary>
    /// Reports no video devices and refuses to redirect any USB device until InstallUsbDriver has
    /// run.
    /// </summary>
    private sealed class UsbPlugin(params UsbDevice[] devices) : IAVPlugin
    {
        private bool _driverInstalled;

        public Task<IEnumerable<PluginDevice>> GetVideoDevices() => Task.FromResult(Enumerable.Empty<PluginDevice>());
        public bool SetVideoDevice(string id) => true;
        public IEnumerable<UsbDevice> GetUsbDevices() => devices;
        public bool EnableUsbDevice(string id) => Redirect(id, true);
        public bool DisableUsbDevice(string id) => Redirect(id, false);
        public bool CanInstallUsbDriver() => !_driverInstalled;
        /// <summary>
        /// The assignment yields true, so the task completes with true and CanInstallUsbDriver
        /// returns false afterwards.
        /// </summary>
        public Task<bool> InstallUsbDriver() => Task.FromResult(_driverInstalled = true);
        /// <summary>
        /// Finds the device only once the driver is installed; the comparison after setting
        /// Redirected is always true, so the result is true exactly when the id matches after
        /// install.
        /// </summary>
        private bool Redirect(string id, bool on) => devices.SingleOrDefault(d => d.Id == id && _driverInstalled) is { } d && (d.Redirected = on) == on;
    }
}
