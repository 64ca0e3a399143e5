/*
 * Runs a full WSP session with the real wrapper, which is created by reflection because its type
 * is not public. BindingAdapter registers the SDK callbacks and connects with a wsp.ini the test
 * writes, using one 64x48 primary screen. The window manager answers main-thread, topology and
 * image-buffer calls, and the audio engine copies every delivered frame into a list. The test
 * waits for the policies and the first screen refresh, then checks states, pixels, audio and
 * webcam acquisition. Finally it disconnects and waits for CloseInSession.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Binding.Windows.Highlander.Adapters;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Audio;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Windows.InSession.Highlander;
using Xunit;

namespace WorkSpacesClient.Tests.Highlander
{
    /// <summary>
    /// A WSP session against the binding stand-in, through the real IHighlanderWrapper, adapter base and plugin loader.
    /// The Windows adapter cannot load here (its window manager is WPF-typed), so a WPF-free subclass wires the same
    /// callbacks it wires.
    /// </summary>
    public sealed class HighlanderSessionTests : IDisposable
    {
        /// <summary>
        /// Screen size in pixels; at 4 bytes per pixel the buffer holds 64*48*4 = 12288 bytes.
        /// </summary>
        private const int Width = 64, Height = 48;
        private readonly TestDevice _device = new TestDevice();
        /// <summary>
        /// Unmanaged memory that ScreenLayoutChanged hands to the session as screen 0's frame
        /// buffer; it is freed in Dispose.
        /// </summary>
        private readonly IntPtr _imageBuffer = Marshal.AllocHGlobal(Width * Height * 4);

        public void Dispose()
        {
            Marshal.FreeHGlobal(_imageBuffer);
            _device.Dispose();
        }

        [Fact]
        public void ASessionConnectsStreamsTheFirstFrameLoadsThePolicyPluginsAndDisconnects()
        {
            Directory.CreateDirectory(_device.AppDataFolder);
            var config = Path.Combine(_device.BaseDirectory, "wsp.ini");
            // These [policies] entries, with the same values, are what the loader is later
            // expected to receive.
            File.WriteAllLines(config, new[] { "[policies]", "plugin_clipboard=1", "plugin_usb=0", "plugin_video_in=1", "c_video_in_protocol=1" });
            // Run wraps the action because a switch expression arm must yield a value.
            var (windows, windowCalls) = Recorder.Create<IWindowManager>((name, args) => name switch
            {
                nameof(IWindowManager.ExecuteOnMainThread) => Run((Action)args[0]),
                nameof(IWindowManager.GetProtocolTopologies) => new List<Topology> { new Topology { ScreenArea = new Rectangle(0, 0, Width, Height), IsPrimary = true } },
                nameof(IWindowManager.GetImageBuffer) => _imageBuffer,
                _ => null
            });
            var samples = new List<float>();
            var (audio, audioCalls) = Recorder.Create<IOutputAudioEngine>((name, args) =>
            {
                if (name == nameof(IOutputAudioEngine.AddFrames))
                {
                    // args[1] is a byte count, so dividing by sizeof(float) gives the sample
                    // count, e.g. 4096 bytes give 1024 floats read from the pointer in args[0].
                    var frames = new float[(int)args[1] / sizeof(float)];
                    Marshal.Copy((IntPtr)args[0], frames, 0, frames.Length);
                    // Locked because audio frames may arrive on a thread other than the test's
                    // while the test reads the list.
                    lock (samples) samples.AddRange(frames);
                }

                return null;
            });
            var loader = new RecordingLoader(windows);
            // Passing true lets Activator use a non-public constructor.
            var wrapper = (IHighlanderWrapper)Activator.CreateInstance(
                typeof(HighlanderPluginLoader).Assembly.GetType("WorkSpacesClient.Windows.InSession.Highlander.WindowsHighlanderWrapper"), true);
            using var adapter = new BindingAdapter(windows, wrapper, loader, config, audio);
            var states = new List<ProtocolState>();
            adapter.ProtocolStateChanged += (_, state) => { lock (states) states.Add(state); };

            adapter.Initialize();

            // Waits up to five seconds for both the policy load and the first screen refresh.
            Assert.True(SpinWait.SpinUntil(() => loader.Policies != null && windowCalls.Named(nameof(IWindowManager.RefreshScreen)).Length > 0, 5000));
            Assert.Equal(new[] { ProtocolState.Running, ProtocolState.Streaming }, states);
            Assert.Single(windowCalls.Named(nameof(IWindowManager.OnStreamingStarted)));
            // Exactly one refresh, of screen 0, covering the whole 64x48 area.
            Assert.Equal($"RefreshScreen(0,{new Rectangle(0, 0, Width, Height)})", windowCalls.Named(nameof(IWindowManager.RefreshScreen)).Single());
            // The last pixel (offset (64*48-1)*4 = 12284) is nonzero, which shows the frame was
            // written into the buffer.
            Assert.NotEqual(0, Marshal.ReadInt32(_imageBuffer, (Width * Height - 1) * 4));
            Assert.Equal(new Dictionary<string, int> { { "plugin_clipboard", 1 }, { "plugin_usb", 0 }, { "plugin_video_in", 1 }, { "c_video_in_protocol", 1 } }, loader.Policies);
            // The policy names reached the loader, but no plugin DLL could be found, so none is
            // kept.
            Assert.Empty(loader.AvailablePlugins);
            Assert.True(adapter.IsStreaming(out _));
            // Waits for the webcam to be acquired and for at least two audio deliveries.
            Assert.True(SpinWait.SpinUntil(() => adapter.WebcamAcquired && audioCalls.Named(nameof(IOutputAudioEngine.AddFrames)).Length > 1, 5000));
            // Each recorded call reads "AddFrames(ptr,size)"; splitting on ',' and ')' puts the
            // size at index 1, and it must be a whole number of two-float frames (multiples of 8
            // bytes).
            Assert.All(audioCalls.Named(nameof(IOutputAudioEngine.AddFrames)), call => Assert.Equal(0, int.Parse(call.Split(',', ')')[1]) % (2 * sizeof(float))));
            lock (samples)
            {
                // Every sample must lie in [-1,1] and at least one must be nonzero, so silence
                // alone fails.
                Assert.All(samples, sample => Assert.InRange(sample, -1f, 1f));
                Assert.Contains(samples, sample => sample != 0);
            }

            adapter.DisconnectSession();

            Assert.True(SpinWait.SpinUntil(() => windowCalls.Named(nameof(IWindowManager.CloseInSession)).Length > 0, 5000));
            // A user disconnect adds Disconnecting and then Closed after the two earlier states.
            Assert.Equal(new[] { ProtocolState.Running, ProtocolState.Streaming, ProtocolState.Disconnecting, ProtocolState.Closed }, states);
            Assert.StartsWith("CloseInSession(UserRequested,", windowCalls.Named(nameof(IWindowManager.CloseInSession)).Single());
        }

        private static object Run(Action action)
        {
            action();
            return null;
        }

        private sealed class RecordingLoader : HighlanderPluginLoader
        {
            public RecordingLoader(IMainThread mainThread)
                : base(mainThread)
            {
            }

            public Dictionary<string, int> Policies { get; private set; }

            /// <summary>
            /// Runs the real loading first, then copies the dictionary so later changes by the
            /// caller cannot alter what the test compares.
            /// </summary>
            public override void LoadPluginsWithPolicies(Dictionary<string, int> policies)
            {
                base.LoadPluginsWithPolicies(policies);
                Policies = new Dictionary<string, int>(policies);
            }
        }

        private sealed class BindingAdapter : HighlanderProtocolAdapterBase
        {
            private readonly IWindowManager _windows;
            private readonly string _config;
            private readonly IOutputAudioEngine _audio;
            /// <summary>
            /// Holds every delegate handed to native code; the native side keeps only a function
            /// pointer, so a delegate collected by the GC would break later callbacks.
            /// </summary>
            private readonly List<Delegate> _callbacks = new List<Delegate>();

            public BindingAdapter(IWindowManager windows, IHighlanderWrapper wrapper, HighlanderPluginLoaderBase loader, string config, IOutputAudioEngine audio)
                : base(windows, null, null, wrapper, new HighlanderMessageParser())
            {
                _windows = windows;
                _config = config;
                _audio = audio;
                _higlanderPluginLoaderBase = loader;
            }

            public bool WebcamAcquired { get; private set; }

            /// <summary>
            /// Only the config entry point is used here; the other two throw so any call to them
            /// fails the test.
            /// </summary>
            public override void InitializeConnectionUsingWsBrokerResource() => throw new InvalidOperationException();

            public override void InitializeConnection() => throw new InvalidOperationException();

            public override void InitializeTripleConnectionViaConfig()
            {
                // Every callback is registered before cgcl_connect, so none of the session's first
                // events is missed.
                HighlanderWrapper.register_connection_callback(Keep<CsCallback_ConnectionCallback>(ConnectionCallback));
                HighlanderWrapper.register_disconnection_callback(Keep<CsCallback_DisconnectionCallback>(DisconnectionCallback));
                HighlanderWrapper.register_hoststate_callback(Keep<CsCallback_HostStateCallback>(HostStateCallback));
                HighlanderWrapper.register_network_state_callback(Keep<CsCallback_NetworkStateCallback>(NetworkStateCallback));
                HighlanderWrapper.register_notification_callback(Keep<CsCallback_NotificationCallback>(NotificationCallBack));
                HighlanderWrapper.register_screen_layout_changed_callback(Keep<CsCallback_ScreenLayoutChangedCallback>(ScreenLayoutChanged));
                HighlanderWrapper.register_screen_delta_callback(Keep<CsCallback_ScreenDeltaCallback>(ScreenDeltaCallback));
                // Audio pointers and sizes go to the engine unchanged.
                HighlanderWrapper.register_audio_data_callback(Keep<CsCallback_AudioDataCallback>((data, size) => _audio.AddFrames(data, size)));
                HighlanderWrapper.cgcl_register_propose_video_in_properties_callback(Keep<CsCallback_CGCLProposeVideoPropertiesCallback>(VideoInPropertiesProposed));
                HighlanderWrapper.cgcl_register_acquire_actuated_video_in_callback(Keep<CsCallback_CGCLAcquireActuatedVideoInCallback>(() => WebcamAcquired = true));
                var topologies = _windows.GetProtocolTopologies();
                // Begun before connecting, so Running is raised ahead of any SDK callback.
                _state.Begin();
                // Connects with the test's config file, a new session id each run, and the window
                // manager's single screen mapped to the WSP layout.
                HighlanderWrapper.cgcl_connect(new CGCLConnectionParams
                {
                    config_file = _config,
                    session_id = Guid.NewGuid().ToString(),
                    screen_layout = new CGCLScreenLayout { number_of_screens = (uint)topologies.Count, screens = HighlanderTopologyMapper.MapTopologiesToWsp(topologies) }
                });
            }

            /// <summary>
            /// Merges the SDK's dirty rectangles into one rectangle covering them all.
            /// </summary>
            protected override Rectangle GetFinalRect(IntPtr dirtyRectanglesPtr, int numberOfRectangles) =>
                HighlanderMappers.GetCompleteDirtyRectangle(HighlanderMappers.DirtyRectanglesFromHighlander(dirtyRectanglesPtr, numberOfRectangles));

            /// <summary>
            /// Sends refreshes to the window manager, where the test records them.
            /// </summary>
            protected override void UpdateDisplayInDirtyRect(int index, IntPtr data, Rectangle? dirtyRect) => _windows.RefreshScreen(index, dirtyRect);

            /// <summary>
            /// Lock keys and mouse input are not driven in this test; these throw so an unexpected
            /// call fails it.
            /// </summary>
            protected override void SyncLockKey(LockKey lockKey, bool stateChanged) => throw new InvalidOperationException();

            protected override void CaculateMousePos(int x, int y, Rectangle agentPerceivedRect, out int mousex, out int mousey) => throw new InvalidOperationException();

            /// <summary>
            /// Points each screen's frame buffer at the window manager's image buffer with a stride
            /// of width*4 (64*4 = 256 bytes), then sets the flag that lets screen deltas be drawn.
            /// </summary>
            private void ScreenLayoutChanged(IntPtr screenLayout, IntPtr frameBuffers)
            {
                var topologies = HighlanderTopologyMapper.MapCgclScreenLayoutToTopologies(screenLayout);
                var buffers = HighlanderTopologyMapper.MapBufferListFromCGCLFrameBufferArray(frameBuffers, topologies.Count);
                for (var i = 0; i < topologies.Count; i++)
                {
                    buffers[i].buffer = _windows.GetImageBuffer(i);
                    buffers[i].stride = topologies[i].ScreenArea.Width * 4;
                }

                _sizeCallbackOnce = true;
            }

            // As the Windows adapter answers a proposal (the webcam plugin is not loaded here): the resolution goes back to the host.
            private static void VideoInPropertiesProposed(IntPtr properties) =>
                HighlanderWrapper.cgcl_propose_video_in_properties(new CGCLVideoProperties(properties, false));

            /// <summary>
            /// Stores the delegate in _callbacks before returning it, so registering and keeping it
            /// alive happen in one step.
            /// </summary>
            private T Keep<T>(T callback) where T : Delegate
            {
                _callbacks.Add(callback);
                return callback;
            }
        }
    }
}
