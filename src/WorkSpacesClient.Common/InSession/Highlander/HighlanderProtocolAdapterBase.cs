/*
 * Drives one WSP streaming session from the platform-independent side. Initialize picks one of
 * three connection paths, and input calls reach the SDK wrapper only while the shared
 * HighlanderSessionState allows it. SDK callbacks move that state and raise ProtocolStateChanged.
 * ConnectionCallback records the sign-in latency and starts a five-second round-trip poll,
 * HostStateCallback marks streaming, and DisconnectionCallback stops polling, decides whether an
 * auto-reconnect is offered, cleans up plugins and, unless shutting down, closes the in-session
 * window. The first policy notification loads plugins, and subclasses supply connecting,
 * rendering, lock-key sync and mouse coordinate mapping.
 */
using System.Diagnostics;
using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.Services;
using WorkSpacesClient.Common.InSession.Highlander.Message;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;
using WorkSpacesClient.Common.Services.Metrics;

namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>
    /// The platform-independent half of the WSP (Highlander) protocol adapter: session state, input, metrics and the
    /// SDK callbacks every platform handles alike. The platform half connects, renders, plays and loads plugins.
    /// </summary>
    public abstract class HighlanderProtocolAdapterBase : ISessionMetricsAdapter, IDisposable
    {
        /// <summary>
        /// Option keys passed to the SDK's set_option by SetLogLocation and
        /// SetOptionControlSchemeChannel.
        /// </summary>
        private const string LogLocationOption = "log_location";
        private const string ControlSchemeChannelOption = "control_scheme_channel";
        /// <summary>
        /// Button numbers that send_mouse_button receives from SendMouseEvent.
        /// </summary>
        private const int LeftButton = 1;
        private const int MiddleButton = 2;
        private const int RightButton = 3;
        /// <summary>
        /// Interval of the round-trip timer started in ConnectionCallback; its first poll runs at
        /// once.
        /// </summary>
        private static readonly TimeSpan RttPollPeriod = TimeSpan.FromSeconds(5);

        private readonly IWindowManager _windowManager;
        private readonly IHighlanderMessageParser<HighlanderMessageBase> _parser;
        private Action<LockKeyStates> _keyboardStateUpdated;
        private IInSessionMetricTracker _metricsTracker;
        /// <summary>
        /// Set by ShutDown or the ShuttingDown setter; it makes DisconnectionCallback skip both the
        /// reconnect offer and closing the window.
        /// </summary>
        private bool _shuttingDown;
        /// <summary>
        /// Restarted by Initialize; both latencies below are read from it in milliseconds.
        /// </summary>
        private readonly Stopwatch _sinceConnect = new Stopwatch();
        /// <summary>
        /// -1 means the milestone has not been reached yet, and IsSsigCompleted and IsStreaming
        /// then report 0. For example, a connection callback 1200 ms after Initialize stores 1200.
        /// </summary>
        private long _ssigLatency = -1;
        private long _streamingLatency = -1;
        /// <summary>
        /// Makes NotificationCallBack load plugins from the first policy message only; later policy
        /// messages are logged and dropped.
        /// </summary>
        private bool _pluginsLoaded;
        /// <summary>
        /// Computed by DisconnectionCallback and read by GetAutoReconnectState, together with the
        /// broker resource saved in SetResource.
        /// </summary>
        private bool _reconnectable;
        private PreparedHighlanderResource _reconnectResource;
        /// <summary>
        /// Swapped out with Interlocked in StopRttPoll, so concurrent stops dispose it at most
        /// once.
        /// </summary>
        private Timer _rttTimer;

        protected readonly IDevice _device;
        protected readonly IHighlanderWrapper _highlanderWrapper;
        /// <summary>
        /// Shared with subclasses. Every input path checks CanInteractWithSdk, which is true only
        /// in Running or Streaming.
        /// </summary>
        protected readonly HighlanderSessionState _state = new HighlanderSessionState();
        protected readonly SequentialDispatcher _keyboardEventDispatcher = new SequentialDispatcher();
        /// <summary>
        /// Supplies the topology size and FPS returned by the metrics getters.
        /// </summary>
        protected readonly ProtocolMetricsCalculator metricsHelper = new ProtocolMetricsCalculator();
        protected HighlanderPluginLoaderBase _higlanderPluginLoaderBase;
        /// <summary>
        /// At most one of these drives Initialize; the broker resource wins when both are set.
        /// </summary>
        protected PreparedHighlanderResource _wsbrokerResource;
        protected HighlanderResourceSummary _highlanderResource;
        /// <summary>
        /// Must be true before ScreenDeltaCallback forwards anything; while it is false, every
        /// delta is dropped.
        /// </summary>
        protected bool _sizeCallbackOnce;

        protected HighlanderProtocolAdapterBase(
            IWindowManager windowManager,
            ISessionManager sessionManager,
            IDevice device,
            IHighlanderWrapper highlanderWrapper,
            IHighlanderMessageParser<HighlanderMessageBase> parser)
        {
            _windowManager = windowManager;
            SessionManager = sessionManager;
            _device = device;
            _highlanderWrapper = highlanderWrapper;
            _parser = parser;
        }

        /// <summary>
        /// Raised by SetState for every transition, including a repeat of the current state.
        /// </summary>
        public event EventHandler<ProtocolState> ProtocolStateChanged;

        /// <summary>
        /// Raised by the round-trip poll with the SDK's round-trip value cast to int.
        /// </summary>
        public event EventHandler<int> RTTUpdated;

        public string Name => "WSP";

        public bool SafeTerminateAfterExit => true;

        /// <summary>
        /// Write-only. The owner uses it to mark an app shutdown, so a later disconnect neither
        /// offers a reconnect nor closes the window.
        /// </summary>
        public bool ShuttingDown
        {
            set => _shuttingDown = value;
        }

        protected ISessionManager SessionManager { get; }

        /// <summary>
        /// Keeps the broker resource both for connecting and for a later reconnect. Initialize
        /// prefers it over a summary set through the other overload.
        /// </summary>
        public void SetResource(PreparedHighlanderResource resource)
        {
            _wsbrokerResource = resource;
            _reconnectResource = resource;
        }

        public void SetResource(HighlanderResourceSummary resource)
        {
            _highlanderResource = resource;
        }

        public void SetMetricsTracker(IInSessionMetricTracker metricsTracker)
        {
            _metricsTracker = metricsTracker;
        }

        /// <summary>
        /// A resource must be set before this call, or the config-based path runs. The stopwatch
        /// restarts here so that both latencies count from this call.
        /// </summary>
        public void Initialize()
        {
            _sinceConnect.Restart();
            if (_wsbrokerResource != null)
            {
                InitializeConnectionUsingWsBrokerResource();
            }
            else if (_highlanderResource != null)
            {
                InitializeConnection();
            }
            else
            {
                InitializeTripleConnectionViaConfig();
            }
        }

        /// <summary>
        /// Subclasses implement the three connection paths that Initialize chooses between.
        /// </summary>
        public abstract void InitializeConnectionUsingWsBrokerResource();

        public abstract void InitializeConnection();

        public abstract void InitializeTripleConnectionViaConfig();

        /// <summary>
        /// Does nothing before a session starts or once it is ending, so repeated calls send only
        /// one cgcl_disconnect. Setting Disconnecting before that call lets DisconnectionCallback
        /// tell a requested close from a lost connection.
        /// </summary>
        public Task DisconnectSession()
        {
            if (_state.Current is ProtocolState.Init or ProtocolState.Disconnecting or ProtocolState.Closed)
            {
                return Task.CompletedTask;
            }

            Log.Info("WSP disconnect requested");
            StopRttPoll();
            SetState(ProtocolState.Disconnecting);
            _highlanderWrapper.cgcl_disconnect();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Flags the shutdown before disconnecting so the disconnection callback skips closing the
        /// window. The second StopRttPoll covers the states in which DisconnectSession returns
        /// early.
        /// </summary>
        public void ShutDown()
        {
            _shuttingDown = true;
            DisconnectSession();
            StopRttPoll();
        }

        public void CleanupResourcesForWindow(int index)
        {
            _highlanderWrapper.release_frame_buffer(index);
        }

        /// <summary>
        /// ReconnectEnabled stays false until a disconnection has been judged reconnectable.
        /// </summary>
        public AutoReconnectState GetAutoReconnectState()
        {
            return new AutoReconnectState { ReconnectEnabled = _reconnectable, Resource = _reconnectResource };
        }

        public void RequestTopology()
        {
            if (!_state.CanInteractWithSdk())
            {
                return;
            }

            _highlanderWrapper.request_screen_layout(_windowManager.GetProtocolTopologies());
        }

        /// <summary>WSP places the first (primary) screen at 0,0 and the others relative to it.</summary>
        public List<Topology> AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies)
        {
            if (topologies == null || topologies.Count == 0)
            {
                return topologies;
            }

            // Offsets every screen by the primary screen's origin, or by the first screen's origin
            // when none is primary. For example, a primary at (1920, 0) and another screen at (0,
            // 0) become (0, 0) and (-1920, 0).
            var origin = (topologies.FirstOrDefault(t => t.IsPrimary) ?? topologies[0]).ScreenArea.Location;
            return topologies.Select(t => new Topology(t)
            {
                ScreenArea = new Rectangle(t.ScreenArea.X - origin.X, t.ScreenArea.Y - origin.Y, t.ScreenArea.Width, t.ScreenArea.Height)
            }).ToList();
        }

        public virtual void VirtualKeyCodeDown(int keycode)
        {
            if (!_state.CanInteractWithSdk())
                return;

            // A press sends state 1, and VirtualKeyCodeUp sends 0 for the release.
            _keyboardEventDispatcher.Dispatch(() => _highlanderWrapper.send_key(keycode, 1));
        }

        public virtual void VirtualKeyCodeUp(int keycode)
        {
            if (!_state.CanInteractWithSdk())
                return;

            _keyboardEventDispatcher.Dispatch(() => _highlanderWrapper.send_key(keycode, 0));
        }

        public void UnicodeDown(char unicodeCharacter)
        {
            Log.Debug("WSP takes key codes only: unicode key down dropped");
        }

        public void UnicodeUp(char unicodeCharacter)
        {
            Log.Debug("WSP takes key codes only: unicode key up dropped");
        }

        /// <summary>
        /// Always reports success; the wrapper's own outcome is not consulted.
        /// </summary>
        public bool SetKeyboardLanguage(string language)
        {
            _highlanderWrapper.set_keyboard_language(language);
            return true;
        }

        public void SetKeyboardStateUpdatedCallback(Action<LockKeyStates> action)
        {
            _keyboardStateUpdated = action;
        }

        /// <summary>
        /// Each lock key is passed along with whether its state differs between the two snapshots,
        /// and the subclass decides what to send. For example, Caps Lock going from off to on with
        /// Num Lock unchanged gives CAPSLOCK true and NUMLOCK false.
        /// </summary>
        public void SyncLockKeys(LockKeyStates newLockKeyStates, LockKeyStates existingLockKeyStates)
        {
            SyncLockKey(LockKey.CAPSLOCK, newLockKeyStates.CapsLock != existingLockKeyStates.CapsLock);
            SyncLockKey(LockKey.NUMLOCK, newLockKeyStates.NumLock != existingLockKeyStates.NumLock);
            SyncLockKey(LockKey.SCROLLLOCK, newLockKeyStates.ScrollLock != existingLockKeyStates.ScrollLock);
            SyncLockKey(LockKey.KANALOCK, newLockKeyStates.Kana != existingLockKeyStates.Kana);
        }

        public void SendMouseEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState, MouseButtonChanged buttonChanged)
        {
            if (!_state.CanInteractWithSdk())
                return;

            // The subclass maps window coordinates into the agent's perceived rectangle before any
            // button event is sent.
            CaculateMousePos(x, y, agentPerceivedRect, out var mouseX, out var mouseY);
            switch (buttonChanged)
            {
                case MouseButtonChanged.Left:
                    _highlanderWrapper.send_mouse_button(mouseX, mouseY, LeftButton, mouseButtonPressedState.LeftPressed ? 1 : 0);
                    break;
                case MouseButtonChanged.Middle:
                    _highlanderWrapper.send_mouse_button(mouseX, mouseY, MiddleButton, mouseButtonPressedState.MiddlePressed ? 1 : 0);
                    break;
                case MouseButtonChanged.Right:
                    _highlanderWrapper.send_mouse_button(mouseX, mouseY, RightButton, mouseButtonPressedState.RightPressed ? 1 : 0);
                    break;
                // Wheel events carry only the vertical change and no position; the horizontal
                // scroll is always sent as 0.
                case MouseButtonChanged.Wheel:
                    _highlanderWrapper.send_mouse_scroll(0, mouseButtonPressedState.MouseWheelChangedY);
                    break;
                // Any other value, including no button change, is sent as a plain pointer move.
                default:
                    _highlanderWrapper.send_mouse_position(mouseX, mouseY);
                    break;
            }
        }

        public void SendMouseMoveEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState)
        {
            if (!_state.CanInteractWithSdk())
                return;

            CaculateMousePos(x, y, agentPerceivedRect, out var mouseX, out var mouseY);
            _highlanderWrapper.send_mouse_position(mouseX, mouseY);
        }

        /// <summary>
        /// Returns true once ConnectionCallback has stored a latency; until then the latency is 0
        /// and the result is false.
        /// </summary>
        public bool IsSsigCompleted(out long latency)
        {
            latency = Math.Max(_ssigLatency, 0);
            return _ssigLatency >= 0;
        }

        /// <summary>
        /// Also counts WaitingForNewLayout as streaming, so a host that paused for a new layout
        /// still reports streaming.
        /// </summary>
        public bool IsStreaming(out long latency)
        {
            latency = Math.Max(_streamingLatency, 0);
            return _state.Current is ProtocolState.Streaming or ProtocolState.WaitingForNewLayout;
        }

        public long RoundTripTimeLatency()
        {
            return _highlanderWrapper.get_session_rtt();
        }

        public long GetToplogySize()
        {
            return metricsHelper.TopologiesSize;
        }

        public long GetFPS()
        {
            return metricsHelper.CalculateFPS();
        }

        /// <summary>
        /// Stops the round-trip timer and the metrics but does not disconnect; DisconnectSession or
        /// ShutDown does that.
        /// </summary>
        public void Dispose()
        {
            StopRttPoll();
            _metricsTracker?.Stop();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Points the SDK logs at the client log's folder, and does nothing when that path has no
        /// directory part.
        /// </summary>
        protected void SetLogLocation()
        {
            var logFolder = Path.GetDirectoryName(Log.LogFilePath);
            if (string.IsNullOrEmpty(logFolder))
            {
                return;
            }

            _highlanderWrapper.set_option(LogLocationOption, logFolder);
        }

        /// <summary>Names the channel the host sends its option (policy) messages on; null turns the channel off.</summary>
        protected void SetOptionControlSchemeChannel(string channel)
        {
            // Null reaches set_option as an empty string.
            _highlanderWrapper.set_option(ControlSchemeChannelOption, channel ?? string.Empty);
        }

        /// <summary>
        /// Runs when the SDK reports the connection. It stores the sign-in latency, enters Running
        /// so input starts flowing, and replaces any earlier round-trip timer with one that fires
        /// immediately and then every five seconds.
        /// </summary>
        protected virtual void ConnectionCallback()
        {
            Log.Info("WSP connection established");
            _ssigLatency = _sinceConnect.ElapsedMilliseconds;
            SetState(ProtocolState.Running);
            _metricsTracker?.Start();
            StopRttPoll();
            _rttTimer = new Timer(_ => PollRtt(), null, TimeSpan.Zero, RttPollPeriod);
        }

        protected virtual void DisconnectionCallback(int reasonCode)
        {
            Log.Info($"WSP disconnected with code {reasonCode}");
            StopRttPoll();
            // Must be read before SetState(Closed) below overwrites the state.
            var requested = _state.Current == ProtocolState.Disconnecting;
            // Only an unrequested loss outside shutdown is reconnectable, and only for a lost
            // content session or a disconnection error. For example, CONTENT_SESSION_LOST after a
            // network drop gives true, while the same code after DisconnectSession gives false.
            _reconnectable = !requested && !_shuttingDown
                && (reasonCode == _highlanderWrapper.CONTENT_SESSION_LOST || reasonCode == _highlanderWrapper.DISCONNECTED_ERROR);
            SetState(ProtocolState.Closed);

            // A plugin cleanup failure is logged so that the metrics and the window close below
            // still run.
            try
            {
                _higlanderPluginLoaderBase?.CleanUpPlugins();
            }
            catch (Exception e)
            {
                Log.Error("WSP plugin cleanup failed", e);
            }

            _metricsTracker?.Stop();
            // Emitted even during shutdown, before the early return.
            Metric.EmitDisconnectMetric(reasonCode, string.Empty, Protocols.WSP);
            if (_shuttingDown)
            {
                return;
            }

            var reason = ToDisconnectReason(reasonCode, requested);
            // The in-session window is closed on the main thread, with the reason mapped by
            // ToDisconnectReason.
            _windowManager.ExecuteOnMainThread(() => _windowManager.CloseInSession(reason, $"WSP disconnection code {reasonCode}"));
        }

        /// <summary>
        /// Any host state other than ready moves Streaming to WaitingForNewLayout, and ready moves
        /// the session to Streaming. Reports that arrive during or after a disconnect are ignored,
        /// so they cannot change the state.
        /// </summary>
        protected virtual void HostStateCallback(int hostState)
        {
            Log.Info($"WSP host state {hostState}");
            if (_state.Current is ProtocolState.Disconnecting or ProtocolState.Closed)
            {
                return;
            }

            if (hostState != _highlanderWrapper.HOST_STATE_CODE_READY)
            {
                if (_state.Current == ProtocolState.Streaming)
                {
                    SetState(ProtocolState.WaitingForNewLayout);
                }

                return;
            }

            // Only the first ready state records the streaming latency and tells the window
            // manager that streaming began. Later ready states, for example after a layout wait,
            // only restore Streaming.
            var firstTime = _streamingLatency < 0;
            if (firstTime)
            {
                _streamingLatency = _sinceConnect.ElapsedMilliseconds;
                Log.Info("WSP Workspace StreamingSuccess");
            }

            SetState(ProtocolState.Streaming);
            if (firstTime)
            {
                _windowManager.OnStreamingStarted();
            }
        }

        /// <summary>
        /// A lost content session while interactive enters Reconnecting and starts the window
        /// manager's reconnect. CONNECTED during Reconnecting sends the acknowledgement and returns
        /// to Streaming if streaming had begun, otherwise to Running. A disconnection error is only
        /// logged here.
        /// </summary>
        protected void NetworkStateCallback(int networkState)
        {
            Log.Info($"WSP network state {networkState}");
            if (networkState == _highlanderWrapper.CONTENT_SESSION_LOST && _state.CanInteractWithSdk())
            {
                SetState(ProtocolState.Reconnecting);
                _windowManager.BeginReconnectSession();
            }
            else if (networkState == _highlanderWrapper.CONNECTED && _state.Current == ProtocolState.Reconnecting)
            {
                _highlanderWrapper.send_reconnect_acknowledgement();
                SetState(_streamingLatency >= 0 ? ProtocolState.Streaming : ProtocolState.Running);
                _windowManager.EndReconnectSession();
            }
            else if (networkState == _highlanderWrapper.DISCONNECTED_ERROR)
            {
                Log.Warning("WSP network reported a disconnection error");
            }
        }

        /// <summary>
        /// Only the first readable policy message loads plugins, and only when a loader exists;
        /// unreadable messages and other message types are logged and dropped. _pluginsLoaded is
        /// set before loading, so a failed load is not retried.
        /// </summary>
        protected void NotificationCallBack(int notificationType, string message)
        {
            HighlanderMessageBase parsed;
            try
            {
                parsed = _parser.Parse(message);
            }
            catch (Exception e)
            {
                Log.Warning($"WSP notification {notificationType} could not be read: {e.Message}");
                return;
            }

            if (parsed?.MessageType != MessageConstant.POLICY_MESSAGE_TYPE || parsed.Policies == null)
            {
                Log.Debug($"WSP notification {notificationType}: {parsed?.MessageType}");
                return;
            }

            if (_pluginsLoaded || _higlanderPluginLoaderBase == null)
            {
                Log.Debug("WSP policies ignored: plugins already loaded or no plugin loader");
                return;
            }

            _pluginsLoaded = true;
            Log.Info($"WSP policies received: {string.Join(", ", parsed.Policies.Select(p => $"{p.Key}={p.Value}"))}");
            try
            {
                _higlanderPluginLoaderBase.LoadPluginsWithPolicies(parsed.Policies);
            }
            catch (Exception e)
            {
                Log.Error("WSP plugins could not be loaded", e);
            }
        }

        /// <summary>
        /// Passes the changed region of screen index to the subclass, which reduces the native
        /// rectangle list to one rectangle. Nothing is passed until _sizeCallbackOnce is true.
        /// </summary>
        protected void ScreenDeltaCallback(int index, IntPtr data, IntPtr dirtyRectangles, int numberOfRectangles)
        {
            if (!_sizeCallbackOnce)
            {
                return;
            }

            UpdateDisplayInDirtyRect(index, data, GetFinalRect(dirtyRectangles, numberOfRectangles));
        }

        /// <summary>
        /// Updates the shared state before raising ProtocolStateChanged, so listeners that query
        /// the state see the new value.
        /// </summary>
        private void SetState(ProtocolState state)
        {
            _state.Set(state);
            ProtocolStateChanged?.Invoke(this, state);
        }

        /// <summary>
        /// Skips ticks while the session is not interactive, such as during Reconnecting. A failing
        /// SDK call is logged rather than thrown from the timer callback.
        /// </summary>
        private void PollRtt()
        {
            if (!_state.CanInteractWithSdk())
            {
                return;
            }

            try
            {
                RTTUpdated?.Invoke(this, (int)_highlanderWrapper.get_session_rtt());
            }
            catch (Exception e)
            {
                Log.Warning($"WSP round trip time poll failed: {e.Message}");
            }
        }

        private void StopRttPoll()
        {
            // Takes the timer out atomically, so concurrent calls dispose it at most once; does
            // nothing when there is no timer.
            Interlocked.Exchange(ref _rttTimer, null)?.Dispose();
        }

        /// <summary>
        /// A requested close maps to UserRequested whatever the code. Otherwise a disconnection
        /// error maps to ProtocolError, a lost content session to ServerUnreachable, and any other
        /// code to ClosedByAgent.
        /// </summary>
        private DisconnectReason ToDisconnectReason(int reasonCode, bool requested)
        {
            if (requested)
            {
                return DisconnectReason.UserRequested;
            }

            if (reasonCode == _highlanderWrapper.DISCONNECTED_ERROR)
            {
                return DisconnectReason.ProtocolError;
            }

            return reasonCode == _highlanderWrapper.CONTENT_SESSION_LOST ? DisconnectReason.ServerUnreachable : DisconnectReason.ClosedByAgent;
        }

        /// <summary>
        /// Platform hooks: reduce the native dirty-rectangle list to one rectangle, draw a frame
        /// region, send lock-key changes, and map window coordinates into the agent's frame.
        /// </summary>
        protected abstract Rectangle GetFinalRect(IntPtr dirtyRectanglesPtr, int numberOfRectangles);

        protected abstract void UpdateDisplayInDirtyRect(int index, IntPtr data, Rectangle? dirtyRect);

        protected abstract void SyncLockKey(LockKey lockKey, bool stateChanged);

        protected abstract void CaculateMousePos(int x, int y, Rectangle agentPerceivedRect, out int mousex, out int mousey);
    }
}
