using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;

namespace WorkSpacesClient.Common.WindowManager
{
    /// <summary>
    /// The platform-independent part of the session window manager: the session windows, the window modes
    /// (single window, full screen, full screen on selected monitors) and the end of the session.
    /// </summary>
    public abstract class WindowManagerBase<TWindow> : IAppState where TWindow : class, ISessionWindow
    {
        protected readonly List<TWindow> _sessionWindows = new List<TWindow>();
        protected readonly IStateManager _stateManager;
        protected readonly ProtocolManager _protocolManager;
        protected readonly ISettingsInteractor _settingsInteractor;
        protected readonly MenuInteractor _menuInteractor;
        protected TopologyChangedHandler _topologyChangedHandler;
        protected Action ctrlAltDelHanlder;

        private readonly IInSessionRouter _inSessionRouter;
        private readonly DisconnectEvent _disconnectEvent;
        private readonly IDialogService _dialogService;
        private readonly ISessionManager _sessionManager;
        private readonly InSessionInteractor _inSessionInteractor;
        private readonly ConnectAttemptTracker _connectAttemptTracker;
        private ISessionFactory _sessionFactory;

        protected WindowManagerBase(
            IStateManager stateManager,
            IInSessionRouter inSessionRouter,
            DisconnectEvent disconnectEvent,
            ProtocolManager protocolManager,
            IDialogService dialogService,
            ISettingsInteractor settingsInteractor,
            MenuInteractor menuInteractor,
            ISessionManager sessionManager,
            InSessionInteractor inSessionInteractor,
            ConnectAttemptTracker connectAttemptTracker)
        {
            _stateManager = stateManager;
            _inSessionRouter = inSessionRouter;
            _disconnectEvent = disconnectEvent;
            _protocolManager = protocolManager;
            _dialogService = dialogService;
            _settingsInteractor = settingsInteractor;
            _menuInteractor = menuInteractor;
            _sessionManager = sessionManager;
            _inSessionInteractor = inSessionInteractor;
            _connectAttemptTracker = connectAttemptTracker;
        }

        public abstract void ExecuteOnMainThread(Action action);

        protected abstract void CreateSessionWindow(WindowPosition windowPosition);

        protected abstract void OnInSessionWindowShown();

        protected abstract void updateSessionWindow();

        public abstract void showForm();

        public abstract void cleanUpPopups();

        public abstract List<LocalScreen> GetScreens();

        public abstract void recoverFullScreenOnSelectedMonitorsMode();

        public void SetSessionFactory(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public void UpdateAppState(WorkspaceAppState state, bool value)
        {
            _stateManager.UpdateAppState(state, value);
        }

        public void SetupInSession(TopologyChangedHandler topologyChangedHandler)
        {
            throw new NotImplementedException();
        }

        public void SetupInSessionForAutoReconnect(TopologyChangedHandler topologyChangedHandler)
        {
            throw new NotImplementedException();
        }

        protected virtual void CleanupSessionAdapters()
        {
            throw new NotImplementedException();
        }

        public void CloseInSession(DisconnectReason reason, string reasonDetail)
        {
            throw new NotImplementedException();
        }

        public bool Exit()
        {
            throw new NotImplementedException();
        }

        public void DisconnectWorkspace()
        {
            Log.Info("Disconnect workspace requested");
            _protocolManager.SetupAdapter?.DisconnectSession();
        }

        public void OnStreamingStarted()
        {
            throw new NotImplementedException();
        }

        public void CloseAllDialogs()
        {
            throw new NotImplementedException();
        }

        public List<Topology> GetProtocolTopologies()
        {
            throw new NotImplementedException();
        }

        public void RealignWindowOrderBasedOnRetrievedTopologies(List<Topology> topologies)
        {
            throw new NotImplementedException();
        }

        public bool IsHighDpiStreamingMode()
        {
            throw new NotImplementedException();
        }

        public int GetInsessionWindowCount() => _sessionWindows.Count;

        public void UpdateWindowViewSize(int index, Rectangle viewSize)
        {
            ExecuteOnMainThread(() => GetSessionWindow(index)?.UpdateViewSize(viewSize));
        }

        public void SetAgentPerceivedWindowDimension(int index, Rectangle dimension)
        {
            var window = GetSessionWindow(index);
            if (window != null)
            {
                window.AgentPerceivedDimension = dimension;
            }
        }

        public void ResetImageSource(int index)
        {
            ExecuteOnMainThread(() => GetSessionWindow(index)?.ResetImageSource());
        }

        public IntPtr GetImageBuffer(int index)
        {
            var buffer = IntPtr.Zero;
            ExecuteOnMainThread(() => buffer = GetSessionWindow(index)?.GetImageBuffer() ?? IntPtr.Zero);
            return buffer;
        }

        public void RefreshScreen(int index, Rectangle? dirtyRect)
        {
            ExecuteOnMainThread(() => GetSessionWindow(index)?.RefreshScreen(dirtyRect));
        }

        public Rectangle GetBoundingRectangle()
        {
            var bounds = Rectangle.Empty;
            foreach (var window in _sessionWindows.ToList())
            {
                bounds = bounds.IsEmpty ? window.AgentPerceivedDimension : Rectangle.Union(bounds, window.AgentPerceivedDimension);
            }

            return bounds;
        }

        public void BeginReconnectSession()
        {
            ExecuteOnMainThread(() => _sessionWindows.ForEach(window => window.BeginReconnect()));
        }

        public void EndReconnectSession()
        {
            ExecuteOnMainThread(() => _sessionWindows.ForEach(window => window.EndReconnect()));
        }

        public void StartTransitionViewWithText(string text)
        {
            ExecuteOnMainThread(() => _sessionWindows.ForEach(window => window.StartTransitionView(text)));
        }

        public void EndTransitionView()
        {
            ExecuteOnMainThread(() => _sessionWindows.ForEach(window => window.EndTransitionView()));
        }

        public void SetCtrlAltDelHandler(Action handler)
        {
            ctrlAltDelHanlder = handler;
        }

        public void DeleteCtrlAltDelHandler()
        {
            ctrlAltDelHanlder = null;
        }

        public void ToggleFullScreenMode()
        {
            if (_settingsInteractor.IsWindowFullScreen || _settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
            {
                EnterSingleWindowMode();
            }
            else
            {
                EnterFullScreenMode();
            }
        }

        public void ToggleFullScreenOnSelectedMonitorsMode()
        {
            if (_settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
            {
                EnterSingleWindowMode();
            }
            else
            {
                showForm();
            }
        }

        public virtual void EnterFullScreenMode(bool forceTopologyChange = false)
        {
            throw new NotImplementedException();
        }

        public virtual void EnterFullScreenOnSelectedMonitorsMode(bool forceTopologyChange = false)
        {
            throw new NotImplementedException();
        }

        public virtual void EnterFullScreenGivenSelectedMonitors(List<LocalScreen> screens, bool forceTopologyChange = false)
        {
            throw new NotImplementedException();
        }

        public virtual void EnterSingleWindowMode()
        {
            throw new NotImplementedException();
        }

        public void UpdateFullScreenMenuText()
        {
            throw new NotImplementedException();
        }

        private TWindow GetSessionWindow(int index)
        {
            if (index < 0 || index >= _sessionWindows.Count)
            {
                Log.Warning($"No session window at index {index} ({_sessionWindows.Count} windows)");
                return null;
            }

            return _sessionWindows[index];
        }
    }
}
