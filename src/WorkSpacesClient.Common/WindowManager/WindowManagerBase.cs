/*
 * Keeps the ordered list of session windows for one streaming session and runs the session's life
 * cycle: setup, automatic reconnect, close and exit. Every window mode (single window, full screen
 * on each screen, full screen on chosen screens) reshapes the same list through ShowOnScreens and
 * CloseSessionWindows. It then saves the mode, refreshes the menu text and notifies the topology
 * handler. Window work goes through the platform's ExecuteOnMainThread, and a window's list index
 * is the screen index that the protocol uses for image buffers, view sizes and per-window cleanup.
 */
using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Services.Metrics;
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
        /// <summary>
        /// Ordered so that index i is protocol screen i;
        /// RealignWindowOrderBasedOnRetrievedTopologies may reorder it to match the protocol.
        /// </summary>
        protected readonly List<TWindow> _sessionWindows = new List<TWindow>();
        protected readonly IStateManager _stateManager;
        protected readonly ProtocolManager _protocolManager;
        protected readonly ISettingsInteractor _settingsInteractor;
        protected readonly MenuInteractor _menuInteractor;
        /// <summary>
        /// Null outside a session, so mode changes made then notify no one.
        /// </summary>
        protected TopologyChangedHandler _topologyChangedHandler;
        /// <summary>
        /// Set and cleared by SetCtrlAltDelHandler and DeleteCtrlAltDelHandler;
        /// CleanupSessionAdapters clears it as well.
        /// </summary>
        protected Action ctrlAltDelHanlder;

        private readonly IInSessionRouter _inSessionRouter;
        private readonly DisconnectEvent _disconnectEvent;
        private readonly IDialogService _dialogService;
        private readonly ISessionManager _sessionManager;
        private readonly InSessionInteractor _inSessionInteractor;
        private readonly ConnectAttemptTracker _connectAttemptTracker;
        /// <summary>
        /// Both full-screen menu items show this text while their mode is active.
        /// </summary>
        private const string ExitFullScreenText = "MENU_EXIT_FULL_SCREEN";
        /// <summary>
        /// Without a factory, CloseInSession cannot reconnect automatically and always takes the
        /// full close path.
        /// </summary>
        private ISessionFactory _sessionFactory;
        /// <summary>
        /// 1 while a session is open, 0 after CloseInSession; it is swapped atomically so a session
        /// closes at most once.
        /// </summary>
        private int _sessionOpen;
        /// <summary>
        /// Set by Exit. It suppresses automatic reconnect and the navigation after close.
        /// SetupInSession resets it, but the auto-reconnect setup does not.
        /// </summary>
        private bool _exitRequested;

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

        /// <summary>
        /// GetImageBuffer and GetProtocolTopologies read values set inside the action, so they rely
        /// on it having run by the time this returns.
        /// </summary>
        public abstract void ExecuteOnMainThread(Action action);

        /// <summary>
        /// Expected to add the new window to _sessionWindows; ShowOnScreens stops when the list
        /// does not grow.
        /// </summary>
        protected abstract void CreateSessionWindow(WindowPosition windowPosition);

        protected abstract void OnInSessionWindowShown();

        /// <summary>
        /// Called on reconnect when windows survived, in place of rebuilding them.
        /// </summary>
        protected abstract void updateSessionWindow();

        public abstract void showForm();

        public abstract void cleanUpPopups();

        /// <summary>
        /// Feeds full-screen mode and decides whether the selected-monitors menu item is visible
        /// (more than one screen).
        /// </summary>
        public abstract List<LocalScreen> GetScreens();

        /// <summary>
        /// Restores the saved selected-monitors layout; the base class never saves or reads that
        /// layout itself.
        /// </summary>
        public abstract void recoverFullScreenOnSelectedMonitorsMode();

        public void SetSessionFactory(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public void UpdateAppState(WorkspaceAppState state, bool value)
        {
            _stateManager.UpdateAppState(state, value);
        }

        /// <summary>
        /// Fresh start: the exit flag is cleared and the session marked open before any window
        /// work, so a later CloseInSession acts on this session.
        /// </summary>
        public void SetupInSession(TopologyChangedHandler topologyChangedHandler)
        {
            Log.Info($"Setting up the {_protocolManager.Name} session");
            _topologyChangedHandler = topologyChangedHandler;
            _exitRequested = false;
            _sessionOpen = 1;
            // SessionFinished is cleared before InSession is set, so the two flags are never both
            // true.
            _stateManager.UpdateAppState(WorkspaceAppState.SessionFinished, false);
            _stateManager.UpdateAppState(WorkspaceAppState.InSession, true);

            ExecuteOnMainThread(() =>
            {
                EnterSavedWindowMode();
                OnInSessionWindowShown();
            });

            // The setup adapter is initialized after the window work has been handed to the main
            // thread.
            _protocolManager.SetupAdapter?.Initialize();
        }

        /// <summary>
        /// Reuses any windows left open by the reconnect path of CloseInSession, and leaves the app
        /// states and the exit flag as they are.
        /// </summary>
        public void SetupInSessionForAutoReconnect(TopologyChangedHandler topologyChangedHandler)
        {
            Log.Info($"Setting up the {_protocolManager.Name} session for an automatic reconnect");
            _topologyChangedHandler = topologyChangedHandler;
            _sessionOpen = 1;

            ExecuteOnMainThread(() =>
            {
                // Windows are rebuilt from the saved mode only if none survived; otherwise the
                // platform updates the existing ones.
                if (_sessionWindows.Count == 0)
                {
                    EnterSavedWindowMode();
                }
                else
                {
                    updateSessionWindow();
                }
            });

            _protocolManager.SetupAdapter?.Initialize();
        }

        /// <summary>
        /// Dropping the handlers stops a closing session from reacting to topology changes or
        /// Ctrl+Alt+Del.
        /// </summary>
        protected virtual void CleanupSessionAdapters()
        {
            _topologyChangedHandler = null;
            ctrlAltDelHanlder = null;
        }

        public void CloseInSession(DisconnectReason reason, string reasonDetail)
        {
            Log.Info($"Closing the session: {reason} ({reasonDetail})");
            // A second close, for example the one that follows Exit's shutdown, finds 0 here and
            // does nothing.
            if (Interlocked.Exchange(ref _sessionOpen, 0) == 0)
            {
                Log.Debug("The session is closed already");
                return;
            }

            // An exit requested by the user never reconnects.
            var reconnect = _exitRequested ? null : _protocolManager.SetupAdapter?.GetAutoReconnectState();
            // All three are needed to reconnect. The windows stay open in their reconnect view,
            // InSession stays true, and OnStreamingStarted later ends the reconnect view.
            if (reconnect?.ReconnectEnabled == true && reconnect.Resource != null && _sessionFactory != null)
            {
                Log.Info("Reconnecting the session automatically");
                ExecuteOnMainThread(() =>
                {
                    CleanupSessionAdapters();
                    BeginReconnectSession();
                    _sessionFactory.ConstructHighlanderSessionForAutoReconnect(reconnect.Resource);
                });
                return;
            }

            // Full close: windows, dialogs and popups go away on the main thread before the
            // protocol is cleared and the app states flip.
            ExecuteOnMainThread(() =>
            {
                _disconnectEvent?.RaiseSessionDisconnected(reason);
                cleanUpPopups();
                CloseAllDialogs();
                // Keeping zero windows closes them all and frees each window's protocol resources.
                CloseSessionWindows(0);
                CleanupSessionAdapters();
            });
            _protocolManager.ClearProtocol();

            _stateManager.UpdateAppState(WorkspaceAppState.InSession, false);
            _stateManager.UpdateAppState(WorkspaceAppState.SessionFinished, true);
            // During exit the application is quitting, so no page is shown.
            if (_exitRequested)
            {
                return;
            }

            // The flag is read and cleared together, so one workspace change request affects only
            // this close.
            var workspaceChanging = _inSessionInteractor.WorkspaceChangeRequested;
            _inSessionInteractor.WorkspaceChangeRequested = false;
            ExecuteOnMainThread(() =>
            {
                if (workspaceChanging)
                {
                    _inSessionRouter.NavigateToWorkspaceStatus();
                }
                else
                {
                    _inSessionRouter.NavigateToSessionEnded(reason, reasonDetail);
                }
            });
        }

        /// <summary>
        /// Returns true when the application may quit now. It returns false when quitting must wait
        /// for the session to finish disconnecting; CloseInSession then runs with the exit flag
        /// set.
        /// </summary>
        public bool Exit()
        {
            var adapter = _protocolManager.ProtocolAdapter;
            var setupAdapter = _protocolManager.SetupAdapter;
            // With no session, or no setup adapter, there is nothing to end.
            if (!_stateManager.WorkspaceAppStates[WorkspaceAppState.InSession] || setupAdapter == null)
            {
                return true;
            }

            _exitRequested = true;
            // Adapters that cannot end safely at exit are only asked to disconnect, and the
            // session closes through the usual disconnect path.
            if (!adapter.SafeTerminateAfterExit)
            {
                Log.Info("Exit requested: disconnecting, the application quits when the session has finished");
                DisconnectWorkspace();
                return false;
            }

            Log.Info("Exit requested: shutting the session down");
            // Shuts down in order: mark as shutting down, disconnect, shut down, then close
            // synchronously with UserRequested as the reason.
            setupAdapter.ShuttingDown = true;
            setupAdapter.DisconnectSession();
            setupAdapter.ShutDown();
            CloseInSession(DisconnectReason.UserRequested, "Application exit");
            return true;
        }

        public void DisconnectWorkspace()
        {
            Log.Info("Disconnect workspace requested");
            _protocolManager.SetupAdapter?.DisconnectSession();
        }

        public void OnStreamingStarted()
        {
            Log.Info($"{_protocolManager.Name} session streaming");
            EndReconnectSession();
        }

        public void CloseAllDialogs()
        {
            ExecuteOnMainThread(() => _dialogService?.CloseAllDialogs());
        }

        /// <summary>
        /// The session windows' areas in window order, relative to the primary window's top-left corner (one window
        /// is primary), as the protocol wants them.
        /// </summary>
        public List<Topology> GetProtocolTopologies()
        {
            var topologies = new List<Topology>();
            // Each window reports its area in screen pixels. Gathering them on the main thread
            // keeps the list from changing while it is read.
            ExecuteOnMainThread(() => topologies = _sessionWindows.Select(window => window.GetTopology()).ToList());
            if (topologies.Count == 0)
            {
                return topologies;
            }

            // If no window claims to be primary, the first one becomes primary; after the loop
            // exactly one is marked.
            var primary = topologies.FirstOrDefault(topology => topology.IsPrimary) ?? topologies[0];
            var origin = primary.ScreenArea.Location;
            foreach (var topology in topologies)
            {
                topology.IsPrimary = topology == primary;
                var area = topology.ScreenArea;
                // Example: the primary window at (1920,0) and another at (0,0) become (0,0) and
                // (-1920,0).
                topology.ScreenArea = new Rectangle(area.X - origin.X, area.Y - origin.Y, area.Width, area.Height);
            }

            // If there is no topology adapter, or it returns null, the relative list is returned
            // as it is.
            return _protocolManager.TopologyAdapter?.AdjustScreenLocationsBasedOnProtocol(topologies) ?? topologies;
        }

        /// <summary>Orders the session windows as the protocol's screens: each screen takes the nearest window left.</summary>
        public void RealignWindowOrderBasedOnRetrievedTopologies(List<Topology> topologies)
        {
            // Compares against the same relative coordinates that were given to the protocol.
            var current = GetProtocolTopologies();
            // A count mismatch means the windows changed since the topologies were built, so no
            // reordering is done.
            if (topologies == null || current.Count != _sessionWindows.Count)
            {
                return;
            }

            var remaining = Enumerable.Range(0, current.Count).ToList();
            var order = new List<int>();
            foreach (var topology in topologies)
            {
                if (remaining.Count == 0)
                {
                    break;
                }

                // Greedy match on the distance between top-left corners. Example: windows at X 0
                // and 1920 with protocol screens at X 1920 then 0 give the order 1,0, which swaps
                // the windows.
                var nearest = remaining.OrderBy(i => Math.Abs(current[i].ScreenArea.X - topology.ScreenArea.X) +
                                                     Math.Abs(current[i].ScreenArea.Y - topology.ScreenArea.Y)).First();
                order.Add(nearest);
                remaining.Remove(nearest);
            }

            // Windows that no protocol screen claimed keep their relative order at the end.
            order.AddRange(remaining);
            // The identity order means the list already matches, so nothing is moved or logged.
            if (order.SequenceEqual(Enumerable.Range(0, order.Count)))
            {
                return;
            }

            Log.Info($"Realigning the session windows to the protocol's order {string.Join(",", order)}");
            var windows = order.Select(i => _sessionWindows[i]).ToList();
            _sessionWindows.Clear();
            _sessionWindows.AddRange(windows);
        }

        public bool IsHighDpiStreamingMode() => _settingsInteractor.IsHighDpiStreamingMode;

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
            // An out-of-range index yields IntPtr.Zero instead of throwing.
            ExecuteOnMainThread(() => buffer = GetSessionWindow(index)?.GetImageBuffer() ?? IntPtr.Zero);
            return buffer;
        }

        public void RefreshScreen(int index, Rectangle? dirtyRect)
        {
            ExecuteOnMainThread(() => GetSessionWindow(index)?.RefreshScreen(dirtyRect));
        }

        /// <summary>
        /// Union of every window's AgentPerceivedDimension. Example: (0,0,1920,1080) and
        /// (1920,0,1280,1024) give (0,0,3200,1080). With no windows the result is Rectangle.Empty.
        /// </summary>
        public Rectangle GetBoundingRectangle()
        {
            var bounds = Rectangle.Empty;
            // Iterates a copy, so the loop does not walk the live list.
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

        /// <summary>
        /// Leaving either full-screen mode returns to a single window; otherwise full screen covers
        /// every screen.
        /// </summary>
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
                // Entering this mode is left to the platform's showForm; only leaving it is
                // handled here.
                showForm();
            }
        }

        public virtual void EnterFullScreenMode(bool forceTopologyChange = false)
        {
            Log.Info("Entering full screen mode");
            // The mode is saved from the window count actually reached; the second flag is true
            // when exactly one window resulted.
            var windowCount = ShowOnScreens(GetScreens());
            _settingsInteractor.SaveWindowMode(true, windowCount == 1, false);
            AfterWindowModeChange(forceTopologyChange);
        }

        public virtual void EnterFullScreenOnSelectedMonitorsMode(bool forceTopologyChange = false)
        {
            Log.Info("Entering full screen mode on the selected monitors");
            // Delegates to the platform. This method neither saves the mode nor refreshes the
            // menu, and it notifies the topology handler only when forced.
            recoverFullScreenOnSelectedMonitorsMode();
            if (forceTopologyChange)
            {
                _topologyChangedHandler?.TopologyChanged(true);
            }
        }

        public virtual void EnterFullScreenGivenSelectedMonitors(List<LocalScreen> screens, bool forceTopologyChange = false)
        {
            // With no screens chosen, the single-window mode is entered and saved instead.
            if (screens == null || screens.Count == 0)
            {
                EnterSingleWindowMode();
                return;
            }

            Log.Info($"Entering full screen mode on {string.Join(", ", screens)}");
            ShowOnScreens(screens);
            _settingsInteractor.SaveWindowMode(false, false, true);
            Metric.Emit(Operation.ApplyFullScreenOnSelectedMonitors);
            AfterWindowModeChange(forceTopologyChange);
        }

        public virtual void EnterSingleWindowMode()
        {
            Log.Info("Entering single window mode");
            ExecuteOnMainThread(() =>
            {
                // The first window is kept and taken out of full screen. If none exists, a window
                // with a default position is created.
                CloseSessionWindows(1);
                if (_sessionWindows.Count == 0)
                {
                    CreateSessionWindow(new WindowPosition());
                }
                else
                {
                    _sessionWindows[0].SetFullScreen(false);
                }
            });
            _settingsInteractor.SaveWindowMode(false, false, false);
            AfterWindowModeChange(false);
        }

        /// <summary>The full-screen items read "Exit full screen" in their mode; the selected-monitors one needs two screens.</summary>
        public void UpdateFullScreenMenuText()
        {
            // Example: in selected-monitors mode both items read the exit text and the second
            // stays visible. In single-window mode with one screen, that item is hidden.
            var onSelectedMonitors = _settingsInteractor.IsWindowFullScreenOnSelectedMonitors;
            _menuInteractor.UpdateMenuText(MenuIdentifier.FullScreen,
                _settingsInteractor.IsWindowFullScreen || onSelectedMonitors ? ExitFullScreenText : "MENU_FULL_SCREEN");
            _menuInteractor.UpdateMenuText(MenuIdentifier.FullScreenNotOnSelectedMonitors,
                onSelectedMonitors ? ExitFullScreenText : "MENU_FULL_SCREEN_SELECTED_MONITORS");
            _menuInteractor.UpdateMenuVisibility(MenuIdentifier.FullScreenNotOnSelectedMonitors, onSelectedMonitors || GetScreens().Count > 1);
        }

        /// <summary>
        /// Replays the mode saved in settings. Full screen takes precedence over selected monitors,
        /// and single window is the fallback.
        /// </summary>
        private void EnterSavedWindowMode()
        {
            if (_settingsInteractor.IsWindowFullScreen)
            {
                EnterFullScreenMode();
            }
            else if (_settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
            {
                recoverFullScreenOnSelectedMonitorsMode();
            }
            else
            {
                EnterSingleWindowMode();
            }

            // Only logged; the session goes on with no windows.
            if (_sessionWindows.Count == 0)
            {
                Log.Warning($"No session window for protocol {_protocolManager.Name}");
            }
        }

        /// <summary>One full-screen window per screen, up to the protocol's maximum; returns the window count.</summary>
        private int ShowOnScreens(List<LocalScreen> screens)
        {
            ExecuteOnMainThread(() =>
            {
                // With no settings adapter the maximum counts as 0, so every window closes and 0
                // is returned.
                var count = Math.Min(screens.Count, _protocolManager.SettingsAdapter?.MaxNumberOfScreens ?? 0);
                // Surplus windows are closed first, so every index below count is either reused or
                // created in order.
                CloseSessionWindows(count);
                for (var i = 0; i < count; i++)
                {
                    // Example: 3 screens, a maximum of 2 and one open window. Window 0 moves full
                    // screen onto screen 0 and window 1 is created on screen 1, giving 2.
                    if (i == _sessionWindows.Count)
                    {
                        CreateSessionWindow(new WindowPosition(screens[i].Bounds));
                        // If creation added no window, the loop stops and the smaller count is
                        // returned.
                        if (i == _sessionWindows.Count)
                        {
                            break;
                        }

                        _sessionWindows[i].SetFullScreen(true);
                    }
                    else
                    {
                        _sessionWindows[i].SetFullScreen(true);
                        _sessionWindows[i].SetPosition(new WindowPosition(screens[i].Bounds));
                    }
                }
            });
            // Counts the windows actually present, which can be fewer than the screens.
            return _sessionWindows.Count;
        }

        private void AfterWindowModeChange(bool forceTopologyChange)
        {
            UpdateFullScreenMenuText();
            // The handler is null outside a session, so mode changes then only update the menu.
            _topologyChangedHandler?.TopologyChanged(forceTopologyChange);
        }

        /// <summary>
        /// Closes windows from the end down to index keep. A keep of 0 closes them all, and one at
        /// or above the count closes none.
        /// </summary>
        private void CloseSessionWindows(int keep)
        {
            // Going backwards leaves the indices of the windows that remain unchanged.
            for (var i = _sessionWindows.Count - 1; i >= keep; i--)
            {
                // Per-window protocol resources are freed by index while that index still names
                // this window.
                _protocolManager.SetupAdapter?.CleanupResourcesForWindow(i);
                var window = _sessionWindows[i];
                // The window leaves the list before it closes, so later index lookups no longer
                // reach it.
                _sessionWindows.RemoveAt(i);
                window.CloseWindow();
            }
        }

        private TWindow GetSessionWindow(int index)
        {
            // Callers use the null result to skip the call; they do not throw.
            if (index < 0 || index >= _sessionWindows.Count)
            {
                Log.Warning($"No session window at index {index} ({_sessionWindows.Count} windows)");
                return null;
            }

            return _sessionWindows[index];
        }
    }
}
