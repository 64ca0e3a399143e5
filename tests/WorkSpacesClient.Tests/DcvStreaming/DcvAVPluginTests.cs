/*
 * Exercises DcvAVPlugin's webcam and microphone handling against the in-process DCV host. Each
 * test gets a fresh connection with two plugged webcams, ids 1 and 2. Streaming is started by a
 * layout request, and the plugin's results are checked together with the connection's streaming
 * status. The constructor's last three arguments are the remembered webcam name, the saved
 * microphone state and whether state is remembered.
 */
using DcvWpf;
using WorkSpacesClient.Windows.InSession.Dcv;
using Xunit;

namespace WorkSpacesClient.Tests.DcvStreaming
{
    [Collection(DcvHost.Name)]
    public class DcvAVPluginTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own connection, closed in
        /// Dispose.
        /// </summary>
        private readonly IDcvConnection _connection = DcvHost.Connect();

        public DcvAVPluginTests()
        {
            Webcam.Plug(1, "Front camera");
            Webcam.Plug(2, "USB camera");
        }

        /// <summary>
        /// The concrete component is needed to plug and unplug devices.
        /// </summary>
        private WebcamComponent Webcam => (WebcamComponent)_connection.Webcam;

        public void Dispose() => DcvHost.Disconnect(_connection);

        [Fact]
        public async Task ListsAttachesSwitchesAndDetachesWebcams()
        {
            var plugin = new DcvAVPlugin(_connection.Audio, _connection.Webcam, null, false, false);
            DcvHost.StartStreaming(_connection);

            // Devices are listed in plug order as id and name.
            Assert.Equal(new[] { "1:Front camera", "2:USB camera" },
                (await plugin.GetVideoDevices()).Select(d => $"{d.Id}:{d.Name}"));

            Assert.True(plugin.SetVideoDevice("2"));
            Assert.Equal("USB camera", plugin.GetAttachedWebcam().Name);
            Assert.True(plugin.SetVideoDevice("1"));
            Assert.Equal("Front camera", plugin.GetAttachedWebcam().Name);
            // Switching between webcams keeps the stream started.
            Assert.Equal(StreamingStatus.Started, _connection.Webcam.CurrentStatus);

            // An unknown id is refused and leaves the current webcam attached.
            Assert.False(plugin.SetVideoDevice("7"));
            Assert.Equal("Front camera", plugin.GetAttachedWebcam().Name);

            // A null id detaches, which counts as success and returns the component to Available.
            Assert.True(plugin.SetVideoDevice(null));
            Assert.Null(plugin.GetAttachedWebcam());
            Assert.Equal(StreamingStatus.Available, _connection.Webcam.CurrentStatus);
        }

        [Fact]
        public void AWebcamWhoseAttachFailsIsReportedAndNotRecordedAsAttached()
        {
            // The fake reuses the real device list so id 1 exists and the attach gets under way.
            var devices = _connection.Webcam.Devices.ToArray();
            // the library's webcam component, its device held by another program: the attach fails once under way
            var (webcam, _) = Recorder.Create<IStreamingComponent>((name, _) => name switch
            {
                "get_CurrentStatus" => StreamingStatus.Available,
                "get_Devices" => devices,
                "AttachAsync" => Task.Run(() => throw new InvalidOperationException("The device is in use.")),
                _ => null,
            });
            var plugin = new DcvAVPlugin(_connection.Audio, webcam, null, false, false);

            Assert.False(plugin.SetVideoDevice("1"));
            Assert.Null(plugin.GetAttachedWebcam());
        }

        [Theory]
        [InlineData("USB camera", "USB camera")]
        [InlineData("Camera of another desk", "Front camera")]
        public void AttachesTheRememberedWebcamWhenTheStreamStarts(string remembered, string expected)
        {
            var plugin = new DcvAVPlugin(_connection.Audio, _connection.Webcam, remembered, false, true);
            // Nothing is attached until the stream starts.
            Assert.Null(plugin.GetAttachedWebcam());

            DcvHost.StartStreaming(_connection);

            Assert.Equal(expected, plugin.GetAttachedWebcam()?.Name);
            Assert.Equal(StreamingStatus.Started, _connection.Webcam.CurrentStatus);
        }

        [Theory]
        [InlineData(true, "Front camera")]
        [InlineData(false, null)]
        public void UnpluggingTheAttachedWebcamFallsBackOnlyWhenTheStateIsRemembered(bool remember, string expected)
        {
            var plugin = new DcvAVPlugin(_connection.Audio, _connection.Webcam, null, false, remember);
            DcvHost.StartStreaming(_connection);
            plugin.SetVideoDevice("2");

            Webcam.Unplug(2);

            Assert.Equal(expected, plugin.GetAttachedWebcam()?.Name);
            Assert.Equal(expected == null ? StreamingStatus.Available : StreamingStatus.Started, _connection.Webcam.CurrentStatus);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MicrophoneTakesTheSavedSettingOnceAvailableThenFollowsMuteRequests(bool savedEnabled)
        {
            var plugin = new DcvAVPlugin(_connection.Audio, _connection.Webcam, null, savedEnabled, false);
            plugin.EnableAudioIn();
            Assert.False(plugin.SupportsAudioInModification());
            Assert.False(plugin.IsAudioInEnabled());

            DcvHost.StartStreaming(_connection);

            Assert.True(plugin.SupportsAudioInModification());
            // The saved setting is applied once the stream starts.
            Assert.Equal(savedEnabled, plugin.IsAudioInEnabled());
            plugin.EnableAudioIn();
            Assert.Equal(StreamingStatus.Started, _connection.Audio.RecordingStatus);
            plugin.DisableAudioIn();
            Assert.False(plugin.IsAudioInEnabled());
            Assert.True(_connection.Audio.IsRecordingMuted);
        }
    }
}
