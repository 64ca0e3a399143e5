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

namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>
    /// The platform-independent half of the WSP (Highlander) protocol adapter: session state, input, metrics and the
    /// SDK callbacks every platform handles alike. The platform half connects, renders, plays and loads plugins.
    /// </summary>
    public abstract class HighlanderProtocolAdapterBase : ISessionMetricsAdapter, IDisposable
    {
        private const string LogLocationOption = "log_location";
        private const string ControlSchemeChannelOption = "control_scheme_channel";

        private readonly IWindowManager _windowManager;
        private readonly IHighlanderMessageParser<HighlanderMessageBase> _parser;
        private Action<LockKeyStates> _keyboardStateUpdated;
        private IInSessionMetricTracker _metricsTracker;
        private bool _shuttingDown;

        protected readonly IDevice _device;
        protected readonly IHighlanderWrapper _highlanderWrapper;
        protected readonly HighlanderSessionState _state = new HighlanderSessionState();
        protected readonly SequentialDispatcher _keyboardEventDispatcher = new SequentialDispatcher();
        protected readonly ProtocolMetricsCalculator metricsHelper = new ProtocolMetricsCalculator();
        protected HighlanderPluginLoaderBase _higlanderPluginLoaderBase;
        protected PreparedHighlanderResource _wsbrokerResource;
        protected HighlanderResourceSummary _highlanderResource;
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

        public event EventHandler<ProtocolState> ProtocolStateChanged;

        public event EventHandler<int> RTTUpdated;

        public string Name => "WSP";

        public bool SafeTerminateAfterExit => true;

        public bool ShuttingDown
        {
            set => _shuttingDown = value;
        }

        protected ISessionManager SessionManager { get; }

        public void SetResource(PreparedHighlanderResource resource)
        {
            _wsbrokerResource = resource;
        }

        public void SetResource(HighlanderResourceSummary resource)
        {
            _highlanderResource = resource;
        }

        public void SetMetricsTracker(IInSessionMetricTracker metricsTracker)
        {
            _metricsTracker = metricsTracker;
        }

        public void Initialize()
        {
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

        public abstract void InitializeConnectionUsingWsBrokerResource();

        public abstract void InitializeConnection();

        public abstract void InitializeTripleConnectionViaConfig();

        public Task DisconnectSession()
        {
            throw new NotImplementedException();
        }

        public void ShutDown()
        {
            throw new NotImplementedException();
        }

        public void CleanupResourcesForWindow(int index)
        {
            _highlanderWrapper.release_frame_buffer(index);
        }

        public AutoReconnectState GetAutoReconnectState()
        {
            throw new NotImplementedException();
        }

        public void RequestTopology()
        {
            if (!_state.CanInteractWithSdk())
            {
                return;
            }

            _highlanderWrapper.request_screen_layout(_windowManager.GetProtocolTopologies());
        }

        public List<Topology> AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies)
        {
            throw new NotImplementedException();
        }

        public virtual void VirtualKeyCodeDown(int keycode)
        {
            if (!_state.CanInteractWithSdk())
                return;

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
            throw new NotImplementedException();
        }

        public void UnicodeUp(char unicodeCharacter)
        {
            throw new NotImplementedException();
        }

        public bool SetKeyboardLanguage(string language)
        {
            _highlanderWrapper.set_keyboard_language(language);
            return true;
        }

        public void SetKeyboardStateUpdatedCallback(Action<LockKeyStates> action)
        {
            _keyboardStateUpdated = action;
        }

        public void SyncLockKeys(LockKeyStates newLockKeyStates, LockKeyStates existingLockKeyStates)
        {
            SyncLockKey(LockKey.CAPSLOCK, newLockKeyStates.CapsLock != existingLockKeyStates.CapsLock);
            SyncLockKey(LockKey.NUMLOCK, newLockKeyStates.NumLock != existingLockKeyStates.NumLock);
            SyncLockKey(LockKey.SCROLLLOCK, newLockKeyStates.ScrollLock != existingLockKeyStates.ScrollLock);
            SyncLockKey(LockKey.KANALOCK, newLockKeyStates.Kana != existingLockKeyStates.Kana);
        }

        public void SendMouseEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState, MouseButtonChanged buttonChanged)
        {
            throw new NotImplementedException();
        }

        public void SendMouseMoveEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState)
        {
            if (!_state.CanInteractWithSdk())
                return;

            CaculateMousePos(x, y, agentPerceivedRect, out var mouseX, out var mouseY);
            _highlanderWrapper.send_mouse_position(mouseX, mouseY);
        }

        public bool IsSsigCompleted(out long latency)
        {
            throw new NotImplementedException();
        }

        public bool IsStreaming(out long latency)
        {
            throw new NotImplementedException();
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

        public void Dispose()
        {
            _metricsTracker?.Stop();
            GC.SuppressFinalize(this);
        }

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
            _highlanderWrapper.set_option(ControlSchemeChannelOption, channel ?? string.Empty);
        }

        protected virtual void ConnectionCallback()
        {
            throw new NotImplementedException();
        }

        protected virtual void DisconnectionCallback(int reasonCode)
        {
            throw new NotImplementedException();
        }

        protected virtual void HostStateCallback(int reasonCode)
        {
            throw new NotImplementedException();
        }

        protected void NetworkStateCallback(int networkState)
        {
            throw new NotImplementedException();
        }

        protected void NotificationCallBack(int notificationType, string message)
        {
            throw new NotImplementedException();
        }

        protected void ScreenDeltaCallback(int index, IntPtr data, IntPtr dirtyRectangles, int numberOfRectangles)
        {
            if (!_sizeCallbackOnce)
            {
                return;
            }

            var dirtyRect = GetFinalRect(dirtyRectangles, numberOfRectangles);
            UpdateDisplayInDirtyRect(index, data, dirtyRect);
        }

        protected abstract Rectangle GetFinalRect(IntPtr dirtyRectanglesPtr, int numberOfRectangles);

        protected abstract void UpdateDisplayInDirtyRect(int index, IntPtr data, Rectangle? dirtyRect);

        protected abstract void SyncLockKey(LockKey lockKey, bool stateChanged);

        protected abstract void CaculateMousePos(int x, int y, Rectangle agentPerceivedRect, out int mousex, out int mousey);
    }
}
