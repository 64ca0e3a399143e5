/*
 * Drives HighlanderProtocolAdapterBase through TestAdapter, which makes the protected SDK
 * callbacks public. The recorded IHighlanderWrapper returns the constants below for its state-code
 * getters, and the recorded window manager runs ExecuteOnMainThread actions inline. TestLoader
 * counts policy loads and cleanups. Most tests call Initialize and Connected before the behaviour
 * they check. They then read the result from the ordered ProtocolStateChanged list in _states, the
 * recorded SDK and window calls, and the adapter's own state queries.
 */
using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;
using Xunit;

namespace WorkSpacesClient.Tests.Highlander
{
    /// <summary>The WSP adapter base's callback-to-state rules, through a WPF-free subclass and recording SDK and window manager.</summary>
    public sealed class HighlanderProtocolAdapterBaseTests : IDisposable
    {
        /// <summary>
        /// Values the SDK getters return; CONNECTED and HOST_STATE_CODE_READY are both 1, so a code
        /// means whatever the callback receiving it takes it to mean.
        /// </summary>
        private const int Connected = 1, HostReady = 1, ContentLost = 2, DisconnectedError = 3;

        private readonly Recorder _sdk;
        private readonly Recorder _windows;
        private readonly TestLoader _loader = new TestLoader();
        private readonly TestAdapter _adapter;
        private readonly List<ProtocolState> _states = new List<ProtocolState>();

        public HighlanderProtocolAdapterBaseTests()
        {
            // session_rtt returns 42u, the value the RTT polling test waits to see raised.
            var (sdk, sdkRecorder) = Recorder.Create<IHighlanderWrapper>((name, _) => name switch
            {
                "get_CONNECTED" => Connected,
                "get_HOST_STATE_CODE_READY" => HostReady,
                "get_CONTENT_SESSION_LOST" => ContentLost,
                "get_DISCONNECTED_ERROR" => DisconnectedError,
                "get_session_rtt" => 42u,
                _ => null
            });
            var (windows, windowsRecorder) = Recorder.Create<IWindowManager>((name, args) =>
            {
                // Runs main-thread work at once, so each callback's effects are visible as soon as
                // it returns.
                if (name == nameof(IWindowManager.ExecuteOnMainThread))
                {
                    ((Action)args[0])();
                }

                return null;
            });
            _sdk = sdkRecorder;
            _windows = windowsRecorder;
            _adapter = new TestAdapter(windows, sdk, _loader);
            // Keeps every state the adapter raises, in order.
            _adapter.ProtocolStateChanged += (_, state) => _states.Add(state);
        }

        public void Dispose() => _adapter.Dispose();

        [Fact]
        public void CallbacksMoveTheSessionThroughStreamingReconnectAndBack()
        {
            // Initialize goes down the config path here (Path becomes "config"), and the first
            // state raised is Running.
            _adapter.Initialize();
            // This key comes before the connection and the second one during Reconnecting; neither
            // may reach send_key.
            _adapter.VirtualKeyCodeDown(0x41);
            _adapter.Connected();
            // Ready gives Streaming, a non-ready code such as 0 gives WaitingForNewLayout, and
            // ready again returns to Streaming.
            _adapter.HostState(HostReady);
            _adapter.HostState(0);
            _adapter.HostState(HostReady);
            // ContentLost on the network callback moves to Reconnecting; Connected afterwards
            // returns to Streaming with one reconnect acknowledgement.
            _adapter.Network(ContentLost);
            _adapter.VirtualKeyCodeDown(0x42);
            _adapter.Network(Connected);

            Assert.Equal("config", _adapter.Path);
            Assert.Equal(new[] { ProtocolState.Running, ProtocolState.Streaming, ProtocolState.WaitingForNewLayout, ProtocolState.Streaming,
                ProtocolState.Reconnecting, ProtocolState.Streaming }, _states);
            // Streaming is reached twice but streaming-started is reported only once.
            Assert.Single(_windows.Named(nameof(IWindowManager.OnStreamingStarted)));
            Assert.Single(_windows.Named(nameof(IWindowManager.BeginReconnectSession)));
            Assert.Single(_windows.Named(nameof(IWindowManager.EndReconnectSession)));
            Assert.Single(_sdk.Named("send_reconnect_acknowledgement"));
            Assert.True(_adapter.IsSsigCompleted(out _));
            Assert.True(_adapter.IsStreaming(out _));
            // Gives any delayed key sending time to run before checking that none reached the SDK.
            Thread.Sleep(200);
            Assert.Empty(_sdk.Named("send_key"));
        }

        /// <summary>
        /// Rows: user disconnect gives UserRequested and no reconnect; DisconnectedError gives
        /// ProtocolError and reconnect; ContentLost gives ServerUnreachable and reconnect; an
        /// unknown code such as 7 gives ClosedByAgent and no reconnect.
        /// </summary>
        [Theory]
        [InlineData(true, 0, DisconnectReason.UserRequested, false)]
        [InlineData(false, DisconnectedError, DisconnectReason.ProtocolError, true)]
        [InlineData(false, ContentLost, DisconnectReason.ServerUnreachable, true)]
        [InlineData(false, 7, DisconnectReason.ClosedByAgent, false)]
        public void DisconnectionClosesTheSessionWithTheReasonTheCodeGives(bool requested, int code, DisconnectReason reason, bool reconnectable)
        {
            // This resource is expected back in the auto-reconnect state.
            var resource = new PreparedHighlanderResource();
            _adapter.SetResource(resource);
            _adapter.Initialize();
            _adapter.Connected();
            _adapter.HostState(HostReady);
            if (requested)
            {
                _adapter.DisconnectSession();
                Assert.Single(_sdk.Named("cgcl_disconnect"));
            }

            _adapter.Disconnected(code);

            Assert.Equal(ProtocolState.Closed, _states.Last());
            // Plugins are cleaned up exactly once per disconnection.
            Assert.Equal(1, _loader.CleanUps);
            Assert.Single(_windows.Named(nameof(IWindowManager.CloseInSession)), c => c.StartsWith($"CloseInSession({reason},", StringComparison.Ordinal));
            Assert.Equal((reconnectable, resource), (_adapter.GetAutoReconnectState().ReconnectEnabled, _adapter.GetAutoReconnectState().Resource));
            // After Closed, a further DisconnectSession sends no more cgcl_disconnect, so the
            // count stays at 1 for a requested disconnect and 0 otherwise.
            _adapter.DisconnectSession();
            Assert.Equal(requested ? 1 : 0, _sdk.Named("cgcl_disconnect").Length);
        }

        [Fact]
        public void ShutDownDisconnectsWithoutClosingTheSessionWindows()
        {
            _adapter.Initialize();
            _adapter.Connected();
            // ShutDown sends the disconnect itself; the callback that follows closes the session
            // without any CloseInSession call.
            _adapter.ShutDown();
            _adapter.Disconnected(0);

            Assert.Single(_sdk.Named("cgcl_disconnect"));
            Assert.Equal(ProtocolState.Closed, _states.Last());
            Assert.Empty(_windows.Named(nameof(IWindowManager.CloseInSession)));
        }

        [Fact]
        public void PolicyMessagesLoadThePluginsOnce()
        {
            // Invalid JSON and non-policy messages are ignored, and a second policy message after
            // the first loads nothing more.
            _adapter.Notify("{ not json");
            _adapter.Notify("{\"MessageType\":\"status\"}");
            _adapter.Notify("{\"MessageType\":\"policy\",\"Policies\":{\"plugin_clipboard\":1,\"plugin_usb\":0}}");
            _adapter.Notify("{\"MessageType\":\"policy\",\"Policies\":{\"plugin_printer\":1}}");

            var policies = Assert.Single(_loader.Loaded);
            Assert.Equal(1, policies["plugin_clipboard"]);
            Assert.Equal(0, policies["plugin_usb"]);
        }

        [Fact]
        public void MouseInputIsOffsetByTheAgentRectangleAndMappedToButtonsAndScroll()
        {
            // The agent rectangle starts at (1920,10), so TestAdapter.CaculateMousePos maps (5,6)
            // to (1925,16) and (7,8) to (1927,18).
            var rect = new Rectangle(1920, 10, 1280, 1024);
            // Sent before Initialize and Connected, so this event must not reach the SDK.
            _adapter.SendMouseEvent(5, 6, rect, new MouseButtonPressedState { LeftPressed = true }, MouseButtonChanged.Left);
            _adapter.Initialize();
            _adapter.Connected();
            _adapter.SendMouseEvent(5, 6, rect, new MouseButtonPressedState { LeftPressed = true }, MouseButtonChanged.Left);
            _adapter.SendMouseEvent(5, 6, rect, new MouseButtonPressedState(), MouseButtonChanged.Right);
            _adapter.SendMouseEvent(5, 6, rect, new MouseButtonPressedState { MouseWheelChangedY = -120 }, MouseButtonChanged.Wheel);
            _adapter.SendMouseMoveEvent(7, 8, rect, new MouseButtonPressedState());

            // A left press is sent as button 1 state 1; a right change with nothing pressed as
            // button 3 state 0; the wheel event goes only to send_mouse_scroll.
            Assert.Equal(new[] { "send_mouse_button(1925,16,1,1)", "send_mouse_button(1925,16,3,0)" }, _sdk.Named("send_mouse_button"));
            Assert.Equal(new[] { "send_mouse_scroll(0,-120)" }, _sdk.Named("send_mouse_scroll"));
            Assert.Equal(new[] { "send_mouse_position(1927,18)" }, _sdk.Named("send_mouse_position"));
        }

        [Fact]
        public void ScreenDeltasRefreshOnlyAfterTheFirstLayoutAndRttIsPolledWhileConnected()
        {
            var rtts = new List<int>();
            _adapter.RTTUpdated += (_, rtt) => rtts.Add(rtt);
            // This delta arrives before any layout and is dropped; after LayoutSeen, Delta(1,3)
            // refreshes screen 1 with GetFinalRect's 3x3 rectangle.
            _adapter.Delta(0, 2);
            _adapter.Initialize();
            _adapter.Connected();
            _adapter.LayoutSeen();
            _adapter.Delta(1, 3);

            Assert.Equal(new[] { (1, (Rectangle?)new Rectangle(0, 0, 3, 3)) }, _adapter.Refreshed);
            // RTT is polled in the background, so the test waits up to two seconds for 42.
            Assert.True(SpinWait.SpinUntil(() => rtts.Contains(42), 2000));
        }

        [Fact]
        public void ScreenLocationsAreMadeRelativeToThePrimaryScreen()
        {
            // The primary is at (1280,-200), so every area shifts by (-1280,+200): (0,0) becomes
            // (-1280,200) and the primary becomes (0,0).
            var adjusted = _adapter.AdjustScreenLocationsBasedOnProtocol(new List<Topology>
            {
                new Topology { ScreenArea = new Rectangle(0, 0, 1280, 1024) },
                new Topology { ScreenArea = new Rectangle(1280, -200, 1920, 1080), IsPrimary = true }
            });

            Assert.Equal(new[] { new Rectangle(-1280, 200, 1280, 1024), new Rectangle(0, 0, 1920, 1080) }, adjusted.Select(t => t.ScreenArea));
        }

        /// <summary>
        /// Records each policy dictionary and counts cleanups; the smart-card and deregister
        /// overrides do nothing.
        /// </summary>
        private sealed class TestLoader : HighlanderPluginLoaderBase
        {
            public List<Dictionary<string, int>> Loaded { get; } = new List<Dictionary<string, int>>();
            public int CleanUps { get; private set; }
            public override void LoadPluginsWithPolicies(Dictionary<string, int> policies) => Loaded.Add(policies);
            public override void CleanUpPlugins() => CleanUps++;
            protected override void DeregisterPlugin(int channelId) { }
            public override void LoadSmartCardPlugin() { }
            public override void StopSmartCardPlugin() { }
        }

        private sealed class TestAdapter : HighlanderProtocolAdapterBase
        {
            public TestAdapter(IWindowManager windowManager, IHighlanderWrapper wrapper, HighlanderPluginLoaderBase loader)
                : base(windowManager, null, null, wrapper, new HighlanderMessageParser())
            {
                // Assigned after the base constructor so that the adapter's plugin calls go to the
                // test loader.
                _higlanderPluginLoaderBase = loader;
            }

            public string Path { get; private set; }
            public List<(int, Rectangle?)> Refreshed { get; } = new List<(int, Rectangle?)>();

            public override void InitializeConnectionUsingWsBrokerResource()
            {
                Begin("broker");
                _wsbrokerResource = null; // as the Windows adapter does once connected
            }
            public override void InitializeConnection() => Begin("summary");
            /// <summary>
            /// Initialize reaches this override in these tests, which the "config" path assertion
            /// relies on.
            /// </summary>
            public override void InitializeTripleConnectionViaConfig() => Begin("config");
            public void Connected() => ConnectionCallback();
            public void Disconnected(int code) => DisconnectionCallback(code);
            public void HostState(int code) => HostStateCallback(code);
            public void Network(int code) => NetworkStateCallback(code);
            /// <summary>
            /// Every notification is delivered on channel 1.
            /// </summary>
            public void Notify(string message) => NotificationCallBack(1, message);
            /// <summary>
            /// Sets the flag that lets screen deltas be drawn, as a first screen layout would.
            /// </summary>
            public void LayoutSeen() => _sizeCallbackOnce = true;
            /// <summary>
            /// The null pointers are never read, because GetFinalRect below ignores them.
            /// </summary>
            public void Delta(int index, int rectangles) => ScreenDeltaCallback(index, IntPtr.Zero, IntPtr.Zero, rectangles);

            /// <summary>
            /// Returns a square whose side is the rectangle count, so the count can be traced into
            /// Refreshed.
            /// </summary>
            protected override Rectangle GetFinalRect(IntPtr dirtyRectanglesPtr, int numberOfRectangles) => new Rectangle(0, 0, numberOfRectangles, numberOfRectangles);
            protected override void UpdateDisplayInDirtyRect(int index, IntPtr data, Rectangle? dirtyRect) => Refreshed.Add((index, dirtyRect));
            protected override void SyncLockKey(LockKey lockKey, bool stateChanged) { }

            /// <summary>
            /// A plain offset with no scaling, so the expected coordinates are the agent origin
            /// plus the input.
            /// </summary>
            protected override void CaculateMousePos(int x, int y, Rectangle agentPerceivedRect, out int mousex, out int mousey)
            {
                mousex = agentPerceivedRect.X + x;
                mousey = agentPerceivedRect.Y + y;
            }

            private void Begin(string path)
            {
                Path = path;
                // Marks the session as begun; this is where the Running state the tests expect
                // first comes from.
                _state.Begin();
            }
        }
    }
}
