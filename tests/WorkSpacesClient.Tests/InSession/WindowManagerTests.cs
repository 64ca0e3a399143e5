/*
 * Tests WindowManagerBase through Manager, a subclass whose windows are plain Window objects and
 * whose screens come from the test's Screens list. Window records position, full-screen, close and
 * reconnect calls. Adapter implements the protocol, settings, setup, topology and metrics
 * interfaces with counters and settable answers. Router records navigations and Factory records
 * the auto-reconnect resource. Settings are stored in files on a TestDevice, and NewSettings reads
 * them back fresh to check what was saved. Most tests call SetupInSession with a
 * TopologyChangedHandler before the behaviour they check.
 */
using System.Drawing;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.WindowManager;
using Xunit;

namespace WorkSpacesClient.Tests.InSession
{
    public sealed class WindowManagerTests : IDisposable
    {
        /// <summary>
        /// Primary is 1920x1080 at the origin, Left is 1280x1024 to its left at (-1280,56), and
        /// Right is a portrait 1080x1920 starting at x 1920.
        /// </summary>
        private static readonly LocalScreen Primary = new LocalScreen(new Rectangle(0, 0, 1920, 1080), 0, true, ScreenRotation.Landscape);
        private static readonly LocalScreen Left = new LocalScreen(new Rectangle(-1280, 56, 1280, 1024), 1, false, ScreenRotation.Landscape);
        private static readonly LocalScreen Right = new LocalScreen(new Rectangle(1920, 0, 1080, 1920), 2, false, ScreenRotation.Portrait);

        private readonly TestDevice _device = new TestDevice();
        private readonly StateManager _state = new StateManager();
        private readonly ProtocolManager _protocol = new ProtocolManager();
        private readonly DisconnectEvent _disconnectEvent = new DisconnectEvent();
        private readonly InSessionInteractor _inSession = new InSessionInteractor();
        private readonly Router _router = new Router();
        private readonly Factory _factory = new Factory();
        private readonly Adapter _adapter = new Adapter();
        private readonly MenuInteractor _menu = new MenuInteractor();
        private readonly SettingsInteractor _settings;
        private readonly Manager _manager;

        public WindowManagerTests()
        {
            // Built before the manager because the manager takes it in its constructor.
            _settings = NewSettings();
            _manager = new Manager(_state, _router, _disconnectEvent, _protocol, _settings, _inSession, _menu);
            _manager.SetSessionFactory(_factory);
            // The adapter becomes the protocol whose MaxNumberOfScreens
            // Manager.CreateSessionWindow checks; without it no window is created.
            _protocol.SetProtocol(_adapter);
        }

        public void Dispose() => _device.Dispose();

        /// <summary>
        /// Windowed mode gives one window whatever the screen count; full screen gives one window
        /// per screen, capped by the maximum (3 screens with max 2 give 2).
        /// </summary>
        [Theory]
        [InlineData(false, 3, 4, 1)]
        [InlineData(true, 3, 2, 2)]
        [InlineData(true, 2, 4, 2)]
        public void SetupInSession_OpensTheSavedModesWindowsUpToTheProtocolMaximum(bool fullScreen, int screens, int max, int expected)
        {
            _settings.SaveIsWindowFullScreen(fullScreen);
            _manager.Screens.AddRange(new[] { Primary, Left, Right }.Take(screens));
            _adapter.MaxNumberOfScreens = max;

            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));

            Assert.Equal(expected, _manager.GetInsessionWindowCount());
            Assert.All(_manager.Windows, w => Assert.Equal(fullScreen, w.FullScreen));
            // Setup initializes the adapter once and reports the windows shown once.
            Assert.Equal((1, 1), (_adapter.Initialized, _manager.Shown));
            Assert.True(_state.WorkspaceAppStates[WorkspaceAppState.InSession]);
            Assert.False(_state.WorkspaceAppStates[WorkspaceAppState.SessionFinished]);
        }

        [Fact]
        public void ProtocolTopologies_AreRelativeToThePrimaryWindow_AndRealignFollowsTheProtocolsOrder()
        {
            _settings.SaveIsWindowFullScreen(true);
            _manager.Screens.AddRange(new[] { Primary, Left });
            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));

            var topologies = _manager.GetProtocolTopologies();
            // The primary screen is at the origin, so the relative areas equal the screen bounds.
            Assert.Equal(new[] { new Rectangle(0, 0, 1920, 1080), new Rectangle(-1280, 56, 1280, 1024) }, topologies.Select(t => t.ScreenArea));
            Assert.Equal(new[] { true, false }, topologies.Select(t => t.IsPrimary));

            var second = _manager.Windows[1];
            // The protocol lists the Left screen first, so realigning moves that window to index 0
            // and the primary flag to the second topology.
            _manager.RealignWindowOrderBasedOnRetrievedTopologies(new List<Topology>
            {
                new Topology { ScreenArea = new Rectangle(-1280, 56, 1280, 1024) },
                new Topology { ScreenArea = new Rectangle(0, 0, 1920, 1080) }
            });

            Assert.Same(second, _manager.Windows[0]);
            Assert.Equal(new[] { false, true }, _manager.GetProtocolTopologies().Select(t => t.IsPrimary));
        }

        [Theory]
        [InlineData(false, "SessionEnded IdleClientClosed")]
        [InlineData(true, "WorkspaceStatus")]
        public void CloseInSession_ClosesTheWindowsAndRoutesByWhatEndedTheSession(bool workspaceChanging, string expected)
        {
            // Records SessionDisconnected so the test can check that it is raised once.
            var raised = new List<DisconnectReason>();
            _disconnectEvent.SessionDisconnected += (_, reason) => raised.Add(reason);
            _manager.Screens.AddRange(new[] { Primary, Left });
            _settings.SaveIsWindowFullScreen(true);
            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));
            var windows = _manager.Windows.ToList();
            _inSession.WorkspaceChangeRequested = workspaceChanging;

            // The second close, e.g. a late callback, must change nothing: one route, one raised
            // reason, and no second cleanup.
            _manager.CloseInSession(DisconnectReason.IdleClientClosed, "idle");
            _manager.CloseInSession(DisconnectReason.ProtocolError, "late callback");

            // A pending workspace change routes to WorkspaceStatus, otherwise to SessionEnded with
            // the first reason.
            Assert.Equal(new[] { expected }, _router.Calls);
            Assert.Equal(new[] { DisconnectReason.IdleClientClosed }, raised);
            Assert.All(windows, w => Assert.True(w.Closed));
            // Resources are cleaned up for window 1 and then window 0, last window first.
            Assert.Equal(new[] { 1, 0 }, _adapter.CleanedWindows);
            Assert.Equal(0, _manager.GetInsessionWindowCount());
            Assert.Null(_protocol.Name);
            Assert.False(_inSession.WorkspaceChangeRequested);
            Assert.False(_state.WorkspaceAppStates[WorkspaceAppState.InSession]);
            Assert.True(_state.WorkspaceAppStates[WorkspaceAppState.SessionFinished]);
        }

        [Fact]
        public void CloseInSession_WithAutoReconnect_KeepsTheWindowsAndRebuildsTheSessionFromTheResource()
        {
            _manager.Screens.Add(Primary);
            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));
            var window = _manager.Windows[0];
            var resource = new PreparedHighlanderResource();
            // With reconnect enabled, closing keeps the window, puts it into reconnecting and
            // rebuilds the session from this resource through the factory.
            _adapter.Reconnect = new AutoReconnectState { ReconnectEnabled = true, Resource = resource };

            _manager.CloseInSession(DisconnectReason.ProtocolError, "network lost");

            Assert.Same(resource, _factory.Resource);
            Assert.Equal((1, false, 1), (window.Reconnecting, window.Closed, _manager.Cleanups));
            Assert.Empty(_router.Calls);
            Assert.True(_state.WorkspaceAppStates[WorkspaceAppState.InSession]);

            _adapter.Reconnect = null;
            // Setting up for auto-reconnect initializes the adapter a second time;
            // OnStreamingStarted then ends the window's reconnect and updates the session window
            // once.
            _manager.SetupInSessionForAutoReconnect(new TopologyChangedHandler(_manager, _adapter));
            _manager.OnStreamingStarted();

            Assert.Equal((1, 2, 0, 1), (_manager.GetInsessionWindowCount(), _adapter.Initialized, window.Reconnecting, _manager.Updated));
        }

        /// <summary>
        /// Out of session, Exit returns true with nothing to disconnect; in session with safe
        /// terminate it shuts down and finishes; without safe terminate it returns false and only
        /// disconnects.
        /// </summary>
        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        public void Exit_EndsARunningSessionAndTellsWhetherTheApplicationMayQuitNow(bool inSession, bool safe, bool expected)
        {
            _manager.Screens.Add(Primary);
            _adapter.SafeTerminateAfterExit = safe;
            if (inSession)
            {
                _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));
            }

            Assert.Equal(expected, _manager.Exit());

            // A safe exit must call ShutDown once and leave the adapter's ShuttingDown flag set.
            Assert.Equal(inSession && safe, _adapter.ShutDowns == 1 && _adapter.ShuttingDown);
            Assert.Equal(inSession ? 1 : 0, _adapter.Disconnects);
            Assert.Equal(inSession && safe, _state.WorkspaceAppStates[WorkspaceAppState.SessionFinished]);
            // Without safe terminate, the session only counts as finished once the later
            // CloseInSession arrives.
            if (inSession && !safe)
            {
                _manager.CloseInSession(DisconnectReason.UserRequested, "disconnected");
                Assert.True(_state.WorkspaceAppStates[WorkspaceAppState.SessionFinished]);
            }

            // Exiting never navigates, whatever the case.
            Assert.Empty(_router.Calls);
        }

        [Fact]
        public void ToggleFullScreen_CoversEveryScreen_SavesTheMode_AndGoesBackToOneWindow()
        {
            _manager.Screens.AddRange(new[] { Primary, Left });
            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));
            // Snapshot taken so the toggle can be shown to request at least one more topology.
            var requests = _adapter.TopologyRequests;

            _manager.ToggleFullScreenMode();

            // In full screen each window takes one screen's bounds, in screen order.
            Assert.Equal(new[] { Primary.Bounds, Left.Bounds }, _manager.Windows.Select(w => w.Area));
            Assert.All(_manager.Windows, w => Assert.True(w.FullScreen));
            // A new interactor reads from the files, which shows the mode was written to disk.
            Assert.True(NewSettings().IsWindowFullScreen);
            Assert.True(_adapter.TopologyRequests > requests);
            // The menu now offers the exit text, and the item for full screen not on selected
            // monitors becomes visible.
            Assert.Equal(("MENU_EXIT_FULL_SCREEN", true), (FullScreenItem().TextId, _menu.IsVisible(MenuIdentifier.FullScreenNotOnSelectedMonitors)));
            // The text id must map to a different localized string, so a translation exists for
            // it.
            Assert.NotEqual(FullScreenItem().TextId, LocalizedStrings.LocalizationManager[FullScreenItem().TextId]);

            var second = _manager.Windows[1];
            _manager.ToggleFullScreenMode();

            // Toggling back leaves one non-full-screen window and closes the second.
            Assert.Equal((1, false, true), (_manager.GetInsessionWindowCount(), _manager.Windows[0].FullScreen, second.Closed));
            Assert.False(NewSettings().IsWindowFullScreen);
            Assert.Equal("MENU_FULL_SCREEN", FullScreenItem().TextId);
        }

        [Fact]
        public void SelectedMonitors_CoverOnlyTheGivenScreens_AndAnEmptySelectionFallsBackToOneWindow()
        {
            _manager.Screens.AddRange(new[] { Primary, Left, Right });
            _manager.SetupInSession(new TopologyChangedHandler(_manager, _adapter));

            // Windows cover only Primary and Right, and the mode is saved as selected monitors
            // rather than plain full screen.
            _manager.EnterFullScreenGivenSelectedMonitors(new List<LocalScreen> { Primary, Right });

            Assert.Equal(new[] { Primary.Bounds, Right.Bounds }, _manager.Windows.Select(w => w.Area));
            var saved = NewSettings();
            Assert.Equal((false, true), (saved.IsWindowFullScreen, saved.IsWindowFullScreenOnSelectedMonitors));

            _manager.ToggleFullScreenOnSelectedMonitorsMode();
            Assert.Equal((1, false), (_manager.GetInsessionWindowCount(), _manager.Windows[0].FullScreen));

            // Turning the mode on again shows the form once instead of entering it directly.
            _manager.ToggleFullScreenOnSelectedMonitorsMode();
            Assert.Equal(1, _manager.FormsShown);

            _manager.EnterFullScreenGivenSelectedMonitors(new List<LocalScreen> { Right });
            // An empty selection falls back to a single window and clears the saved
            // selected-monitors flag.
            _manager.EnterFullScreenGivenSelectedMonitors(new List<LocalScreen>());
            Assert.Equal((1, false), (_manager.GetInsessionWindowCount(), _manager.Windows[0].FullScreen));
            Assert.False(NewSettings().IsWindowFullScreenOnSelectedMonitors);
        }

        [Fact]
        public void DisplaySettings_RoundTripThroughTheAppDataFolder_OneFullScreenModeAtATime()
        {
            // The layout and selection are stored as space-separated "x,y,width,height" entries.
            _settings.SaveLatestOSDesktopLayout("0,0,1920,1080 1920,0,1080,1920");
            _settings.SaveSelectedMonitors("1920,0,1080,1920");
            _settings.SaveWindowMode(true, true, true);

            var reloaded = NewSettings();
            Assert.Equal("0,0,1920,1080 1920,0,1080,1920", reloaded.LoadLatestOSDesktopLayout());
            Assert.Equal("1920,0,1080,1920", reloaded.LoadSelectedMonitors());
            // Saving (true,true,true) keeps full screen and single monitor but drops selected
            // monitors.
            Assert.Equal((true, true, false), (reloaded.IsWindowFullScreen, reloaded.IsWindowFullScreenSingleMonitor, reloaded.IsWindowFullScreenOnSelectedMonitors));

            reloaded.SaveWindowMode(false, true, true);
            // Saving (false,true,true) clears both full screen and single monitor and keeps
            // selected monitors.
            Assert.Equal((false, false, true), (NewSettings().IsWindowFullScreen, NewSettings().IsWindowFullScreenSingleMonitor, NewSettings().IsWindowFullScreenOnSelectedMonitors));
        }

        [Fact]
        public void MetricTracker_SamplesTheAdapterOnStart_AndReportsSsigOnce()
        {
            var tracker = new InSessionMetricTracker();
            tracker.SetAdapter(_adapter);

            tracker.Start();
            // Waits up to ten seconds for the tracker's first GetToplogySize call, which sets
            // Sampled.
            Assert.True(_adapter.Sampled.Wait(TimeSpan.FromSeconds(10)));
            tracker.Stop();

            // The SSIG result is queried once for the whole run.
            Assert.Equal(1, _adapter.SsigQueries);
        }

        /// <summary>
        /// Picks the single FullScreen item across every menu GetMenus(true) returns.
        /// </summary>
        private MenuDto FullScreenItem() =>
            _menu.GetMenus(true).SelectMany(menu => menu.MenuItems).Single(item => item.MenuId == MenuIdentifier.FullScreen);

        /// <summary>
        /// Each call builds a fresh interactor over the device's files, so it sees only what was
        /// saved.
        /// </summary>
        private SettingsInteractor NewSettings() => new SettingsInteractor(
            new FileStorageProvider<ClientSettingsPersistenceEntity>(_device),
            new FileStorageProvider<DCVSessionPeripheralSettingsPersistenceEntity>(_device),
            new FileStorageProvider<DisplaySettingsPersistenceEntity>(_device));

        /// <summary>
        /// Records what the manager asks of a session window; drawing and transition calls do
        /// nothing.
        /// </summary>
        private sealed class Window : ISessionWindow
        {
            public Rectangle Area;
            public bool Primary, FullScreen, Closed;
            public int Reconnecting;

            public Rectangle AgentPerceivedDimension { get; set; }
            /// <summary>
            /// Builds the topology from the recorded area and primary flag, which
            /// GetProtocolTopologies reads.
            /// </summary>
            public Topology GetTopology() => new Topology { ScreenArea = Area, IsPrimary = Primary };
            public void SetPosition(WindowPosition windowPosition) => Area = windowPosition.Position;
            public void SetFullScreen(bool fullScreen) => FullScreen = fullScreen;
            public void CloseWindow() => Closed = true;
            public void UpdateViewSize(Rectangle viewSize) { }
            public void ResetImageSource() { }
            public IntPtr GetImageBuffer() => IntPtr.Zero;
            public void RefreshScreen(Rectangle? dirtyRect) { }
            /// <summary>
            /// Counts BeginReconnect calls, and EndReconnect resets the count to 0.
            /// </summary>
            public void BeginReconnect() => Reconnecting++;
            public void EndReconnect() => Reconnecting = 0;
            public void StartTransitionView(string text) { }
            public void EndTransitionView() { }
        }

        /// <summary>The window manager with test windows, run on the test's thread like the WPF one runs on its dispatcher.</summary>
        private sealed class Manager : WindowManagerBase<Window>, IWindowManager
        {
            /// <summary>
            /// Screens the test supplies; GetScreens returns a copy of this list.
            /// </summary>
            public readonly List<LocalScreen> Screens = new List<LocalScreen>();
            /// <summary>
            /// Counters for window shown, session updated, adapter cleanups and forms shown.
            /// </summary>
            public int Shown, Updated, Cleanups, FormsShown;

            public Manager(IStateManager state, IInSessionRouter router, DisconnectEvent disconnectEvent, ProtocolManager protocol,
                ISettingsInteractor settings, InSessionInteractor inSession, MenuInteractor menu)
                : base(state, router, disconnectEvent, protocol, null, settings, menu, new SessionManager(),
                    inSession, new ConnectAttemptTracker())
            {
            }

            /// <summary>
            /// Exposes the base's own list, so reordering and closing by the manager show up here.
            /// </summary>
            public List<Window> Windows => _sessionWindows;

            /// <summary>
            /// Runs actions inline on the test's thread.
            /// </summary>
            public override void ExecuteOnMainThread(Action action)
            {
                action();
            }

            protected override void CreateSessionWindow(WindowPosition windowPosition)
            {
                // Creates nothing without a settings adapter or once MaxNumberOfScreens windows
                // exist, which is how the screen cap is applied.
                if (_protocolManager.SettingsAdapter == null || _sessionWindows.Count >= _protocolManager.SettingsAdapter.MaxNumberOfScreens)
                {
                    return;
                }

                // An empty position gets a default 1024x768 window at (100,100).
                var area = windowPosition.Position.IsEmpty ? new Rectangle(100, 100, 1024, 768) : windowPosition.Position;
                // A window is primary if the screen containing its top-left is primary, or if no
                // screen contains it; e.g. an area at (-1280,56) lies on Left and is not primary.
                _sessionWindows.Add(new Window { Area = area, Primary = Screens.FirstOrDefault(s => s.Bounds.Contains(area.Location))?.IsPrimary ?? true });
            }

            protected override void OnInSessionWindowShown() => Shown++;
            protected override void updateSessionWindow() => Updated++;
            /// <summary>
            /// Counts each cleanup and still runs the base cleanup, so adapter resources are
            /// released as in the real manager.
            /// </summary>
            protected override void CleanupSessionAdapters()
            {
                Cleanups++;
                base.CleanupSessionAdapters();
            }

            public override void showForm() => FormsShown++;
            public override void cleanUpPopups() { }
            public override List<LocalScreen> GetScreens() => Screens.ToList();
            /// <summary>
            /// Recovering the selected-monitors mode drops to single window mode, as the
            /// empty-selection assertions expect.
            /// </summary>
            public override void recoverFullScreenOnSelectedMonitorsMode() => EnterSingleWindowMode();
            /// <summary>
            /// Runs the Ctrl+Alt+Delete handler only when one is set.
            /// </summary>
            public void SendCtrlAltDelete() => ctrlAltDelHanlder?.Invoke();
        }

        private sealed class Adapter : IProtocolAdapter, IProtocolSettingsAdapter, ISetupProtocolAdapter, ITopologyUpdateProtocolAdapter, ISessionMetricsAdapter
        {
            /// <summary>
            /// Four by default, so most tests are limited only by the screens they add.
            /// </summary>
            public int MaxNumberOfScreens { get; set; } = 4;
            public bool SafeTerminateAfterExit { get; set; } = true;
            public bool ShuttingDown { get; set; }
            public AutoReconnectState Reconnect;
            public int Initialized, Disconnects, ShutDowns, TopologyRequests, SsigQueries;
            public readonly List<int> CleanedWindows = new List<int>();
            public readonly ManualResetEventSlim Sampled = new ManualResetEventSlim();

            public string Name => "Test";
            public IAVPlugin AVPlugin => null;
            public string ConnectionType => "TCP";
            /// <summary>
            /// Both events ignore subscribers, so the adapter never raises states or RTT itself.
            /// </summary>
            public event EventHandler<ProtocolState> ProtocolStateChanged { add { } remove { } }
            public event EventHandler<int> RTTUpdated { add { } remove { } }
            public void Initialize() => Initialized++;
            public Task DisconnectSession() { Disconnects++; return Task.CompletedTask; }
            public void ShutDown() => ShutDowns++;
            public void CleanupResourcesForWindow(int index) => CleanedWindows.Add(index);
            public AutoReconnectState GetAutoReconnectState() => Reconnect;
            public void RequestTopology() => TopologyRequests++;
            /// <summary>
            /// Returns the list unchanged, so protocol topologies equal the window topologies.
            /// </summary>
            public List<Topology> AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies) => topologies;

            public bool IsSsigCompleted(out long latency)
            {
                SsigQueries++;
                // Always reports SSIG complete with 120 ms, and counts each query.
                latency = 120;
                return true;
            }

            public bool IsStreaming(out long latency)
            {
                latency = 0;
                return false;
            }

            public long RoundTripTimeLatency() => 30;
            public long GetFPS() => 25;

            /// <summary>
            /// Signals Sampled so the metric test knows the tracker has taken a sample.
            /// </summary>
            public long GetToplogySize()
            {
                Sampled.Set();
                return 1;
            }
        }

        private sealed class Router : IInSessionRouter
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Keeps only the reason, which is what the close tests compare.
            /// </summary>
            public void NavigateToSessionEnded(DisconnectReason reason, string reasonDetail) => Calls.Add($"SessionEnded {reason}");
            public void NavigateToWorkspaceStatus() => Calls.Add("WorkspaceStatus");
        }

        private sealed class Factory : ISessionFactory
        {
            public PreparedHighlanderResource Resource;
            public void ConstructHighlanderSession(PreparedHighlanderResource resource) { }
            public void ConstructHighlanderSession(HighlanderResourceSummary resource) { }
            public void ConstructHighlanderSession() { }
            /// <summary>
            /// Only the auto-reconnect construction records its resource; the other constructors do
            /// nothing.
            /// </summary>
            public void ConstructHighlanderSessionForAutoReconnect(PreparedHighlanderResource resource) => Resource = resource;
            public void ConstructPcoipSession(PreparedResource resource) { }
            public void ConstructDcvSession(PreparedDcvResource dcvResource) { }
        }
    }
}
