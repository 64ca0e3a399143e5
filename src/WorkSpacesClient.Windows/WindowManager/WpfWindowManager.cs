/*
 * Manages the WPF session windows of a remote session: it creates them, switches them between
 * windowed, full-screen and full-screen-on-selected-monitors layouts, and runs the monitor
 * selection dialog. Display changes and host connections trigger topology updates and rebuild the
 * monitor list, then re-enter whichever full-screen mode the settings hold. In the dialog, each
 * monitor item feeds the shared selectedMonitors set and an adjacency graph decides which monitors
 * may still be toggled. Apply saves the layout and the selection as strings and enters full screen
 * on those screens. For multi-screen layouts the session windows can be reparented through Win32
 * into one borderless wrapper window, and every layout change is refused while a Teams screen
 * share window is found under DCV.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Highlander;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.Tracker;
using WorkSpacesClient.Common.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase;
using WorkSpacesClient.Common.UseCases.MenuUseCase.MenuActions;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.WindowManager;
using WorkSpacesClient.Windows.InSession;
using WorkSpacesClient.Windows.InSession.Dcv;
using WorkSpacesClient.Windows.InSession.Keyboard;
using WorkSpacesClient.Windows.InSession.Mouse;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UseCases.ErrorDialogUseCase;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;
using Screen = System.Windows.Forms.Screen;

namespace WorkSpacesClient.Windows.WindowManager
{
    /// <summary>
    /// Besides window management, this class serves the full-screen, focus-escape and minimize menu
    /// actions; the two toggle actions are explicit interface implementations at the end that
    /// forward to the base class.
    /// </summary>
    public class WpfWindowManager : WindowManagerBase<SessionWindow>, IWpfWindowManager, IWindowManager, IToggleFullScreenMenuAction, IToggleFullScreenOnSelectedMonitorsMenuAction, IFocusEscapeSessionMenuAction, IMinimizedClientMenuAction
    {
        /// <summary>
        /// Win32 and GDI imports used to build window regions, reparent session windows into the
        /// wrapper window and enumerate child windows by class name.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Index passed to GetWindowLong/SetWindowLong to read or write the window style bits.
            /// </summary>
            internal const int GWL_STYLE = -16;
            internal const int GWLP_HWNDPARENT = -8;
            /// <summary>
            /// Style bit added to each session window while it is parented to the wrapper, and
            /// removed again in CleanupFullScreenWindow.
            /// </summary>
            internal const uint WS_CHILD = 0x40000000;

            /// <summary>
            /// Callback for EnumChildWindows; returning false stops the enumeration, returning true
            /// continues it.
            /// </summary>
            internal delegate bool EnumWindowProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("Gdi32.dll")]
            internal static extern int CombineRgn(IntPtr hrgnDst, IntPtr hrgnSrc1, IntPtr hrgnSrc2, int iMode);

            [DllImport("Gdi32.dll")]
            internal static extern IntPtr CreateRectRgn(int x1, int y1, int x2, int y2);

            [DllImport("Gdi32.dll")]
            internal static extern bool DeleteObject(IntPtr hObject);

            /// <summary>
            /// Binds the ANSI entry point and returns the 32-bit style value as uint, so WS_CHILD
            /// can be OR-ed in or masked out directly.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "GetWindowLongA", SetLastError = true)]
            internal static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern bool GetWindowRect(IntPtr handle, out RECT rectangle);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern bool MoveWindow(IntPtr handle, int newX, int newY, int newWidth, int newHeight,
                bool repaint);

            [DllImport("user32.dll")]
            internal static extern bool ScreenToClient(IntPtr handle, ref POINT point);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern IntPtr SetParent(IntPtr handleChild, IntPtr handleNewParent);

            [DllImport("user32.dll", EntryPoint = "SetWindowLongA", SetLastError = true)]
            internal static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern bool EnumChildWindows(IntPtr hWnd, EnumWindowProc callback, IntPtr lParam);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

            /// <summary>
            /// Filled with screen coordinates and converted in place by ScreenToClient into client
            /// coordinates of the wrapper.
            /// </summary>
            internal struct POINT
            {
                public int X;
                public int Y;
            }

            /// <summary>
            /// Window rectangle in screen pixels as returned by GetWindowRect.
            /// </summary>
            internal struct RECT
            {
                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }
        }

        private readonly IMenuPresenterOutput _menuCoordinator;
        private readonly FocusEvent _focusEvent;
        private IWindowsKeyboardSyncHandler _keyboardHandler;
        private WindowsMouseEventHandler _mouseEventHandler;
        private WindowsKeyboardBlocker _keyboardBlocker;
        /// <summary>
        /// Canvas items currently checked in the dialog. Only the PropertyChanged handler attached
        /// in createMonitorCanvasItems changes it, apart from the Clear in
        /// LoadLastAppliedMonitorSelection; GetSelectedScreens and SaveLatestMonitorConfig read it.
        /// </summary>
        private HashSet<MonitorCanvasItem> selectedMonitors;
        /// <summary>
        /// The monitor selection dialog. It stays null until CreateMonitorDisplayContent runs and
        /// is set back to null by cleanUpPopups.
        /// </summary>
        private MonitorsWindow? monitorsWindow;
        private const bool assertAdjacency = true;
        /// <summary>
        /// One set per monitor, indexed by the item's 1-based Number minus one. Each set also
        /// contains the monitor itself, because AreAdjacent is true for a rectangle compared with
        /// itself.
        /// </summary>
        private List<HashSet<MonitorCanvasItem>> adjacencyList;
        private readonly DialogService _dialogService;
        /// <summary>
        /// Snapshot of Screen.AllScreens used to ignore display change events in which no bounds
        /// actually changed.
        /// </summary>
        private System.Windows.Forms.Screen[] _previousScreens = null;
        /// <summary>
        /// Borderless top-level window that hosts the reparented session windows. It is hidden
        /// rather than discarded when leaving multi-screen mode without closing.
        /// </summary>
        private Window? _fullScreenWindow;
        /// <summary>
        /// Bound by the dialog; rebuilt from scratch each time createMonitorCanvasItems runs.
        /// </summary>
        public ObservableCollection<MonitorCanvasItem> Monitors { get; private set; }
        /// <summary>
        /// Width and height of the bounding box of the current layout, as computed by
        /// CalculateVirtualSize.
        /// </summary>
        public Size VirtualSize { get; private set; }
        /// <summary>
        /// A new RelayCommand is built on every read; it runs PrepareFullScreenOnSelectedMonitors
        /// when the dialog's Apply is triggered.
        /// </summary>
        public ICommand PrepareFullScreenOnSelectedMonitorsCommand => new RelayCommand(PrepareFullScreenOnSelectedMonitors);
        private string latestOSDesktopLayout = "";
        private string latestSelectedMonitors = "";

        public WpfWindowManager(
            ISettingsInteractor settingsInteractor,
            IMenuPresenterOutput menuCoordinator,
            IStateManager stateManager,
            IInSessionRouter inSessionRouter,
            ISessionManager sessionManager,
            IAddInsManagerNotifier addInsManagerNotifier,
            ProtocolManager protocolManager,
            MenuInteractor menuInteractor,
            FocusEvent focusEvent,
            DialogService dialogService,
            DisconnectEvent disconnectEvent,
            HostConnectedEvent hostConnectedEvent,
            InSessionInteractor inSessionInteractor,
            ConnectAttemptTracker connectAttempt
            ) : base(stateManager, inSessionRouter, disconnectEvent, protocolManager, dialogService, settingsInteractor, menuInteractor, sessionManager, inSessionInteractor, connectAttempt)
        {
            _focusEvent = focusEvent;
            _menuCoordinator = menuCoordinator;
            _dialogService = dialogService;

            // Forces a topology update once the host connects. The null-conditional makes it a
            // no-op if no topology handler has been supplied yet.
            hostConnectedEvent.HostConnected += (sender, args) =>
            {
                _topologyChangedHandler?.TopologyChanged(true);
            };

            // SystemEvents is static, so this subscription keeps the manager reachable for as long
            // as it stays subscribed.
            SystemEvents.DisplaySettingsChanged += DisplaySettingsChanged;

            if (addInsManagerNotifier != null)
            {
                addInsManagerNotifier.AddInWindowCreated += OnAddInWindowCreated;
            }

            if (disconnectEvent != null)
            {
                // On a DCV disconnect the wrapper window is closed and released (close=true)
                // instead of only hidden.
                disconnectEvent.SessionDisconnected += (sender, args) =>
                {
                    if(_protocolManager.Name == "DCV")
                        CleanupFullScreenWindow(true);
                };
            }
            else
            {
                Log.Warning("Cannot subscribe to SessionDisconnected events");
            }
        }

        /// <summary>
        /// Indexes straight into the session window list, so an index at or beyond its count
        /// throws.
        /// </summary>
        public ContentControl GetContentControlAt(int index)
        {
            return _sessionWindows[index].GetContentControl();
        }

        /// <summary>
        /// Uses the first session window, so at least one session window must exist when this is
        /// read.
        /// </summary>
        public HwndSource WindowSource => (HwndSource)PresentationSource.FromVisual(_sessionWindows[0]);

        /// <summary>
        /// Handles are collected on the dispatcher thread. The result is empty when there are no
        /// session windows, and also when the lambda throws, because ExecuteOnMainThread logs and
        /// swallows the exception.
        /// </summary>
        public nint[] WindowHandles
        {
            get
            {
                var hwnds = Array.Empty<nint>();
                ExecuteOnMainThread(() => hwnds = _sessionWindows == null
                    ? Array.Empty<nint>()
                    : _sessionWindows.Select(w => w.GetHwnd()).ToArray());

                return hwnds;
            }
        }

        /// <summary>
        /// Filters out spurious events: only when the screen count is unchanged are the bounds
        /// compared index by index, and a differing count, or no previous snapshot, counts as a
        /// change. After a real change, and only while in session, the monitor list is rebuilt and
        /// the saved full-screen mode is re-entered with a forced topology change.
        /// </summary>
        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // We sometimes get a display settings change event without a display actually changing,
            // so check for that case and ignore.
            if (_previousScreens != null && _previousScreens.Length == Screen.AllScreens.Length)
            {
                var screensChanged = false;
                for (var i = 0; i < Screen.AllScreens.Length; ++i)
                {
                    if (_previousScreens[i].Bounds != Screen.AllScreens[i].Bounds)
                    {
                        screensChanged = true;
                        break;
                    }
                }

                if (!screensChanged)
                {
                    return;
                }
            }

            // The snapshot is refreshed before the in-session check, so a change seen outside a
            // session is not reported again later.
            _previousScreens = Screen.AllScreens;
            Log.Info("Screens changed");

            if (!_stateManager.WorkspaceAppStates[WorkspaceAppState.InSession])
            {
                return;
            }

            // Rebuilt first so that the selected-monitors path below works on canvas items for the
            // new layout.
            CreateMonitorDisplayContent();
            if (_settingsInteractor.IsWindowFullScreen)
            {
                EnterFullScreenMode(true);
            }
            else if (_settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
            {
                EnterFullScreenOnSelectedMonitorsMode(true);
            }
            else
            {
                UpdateFullScreenMenuText();
                // The selected-monitors menu entry is only meaningful with more than one screen;
                // with a single screen it is hidden and any open selection dialog is closed.
                if (Screen.AllScreens.Length > 1)
                {
                    _menuInteractor.UpdateMenuVisibility(MenuIdentifier.FullScreenNotOnSelectedMonitors, true);
                }
                else
                {
                    _menuInteractor.UpdateMenuVisibility(MenuIdentifier.FullScreenNotOnSelectedMonitors, false);
                    cleanUpPopups();
                }
            }
        }

        /// <summary>
        /// EnumChildWindows visits every descendant of the parent, not only direct children. The
        /// callback captures found and stops the enumeration at the first window whose class name
        /// matches, using a 256-character buffer for the name.
        /// </summary>
        private static bool DetectScreenShareWindowInChildren(IntPtr parentHandle)
        {
            bool found = false;

            NativeMethods.EnumChildWindows(parentHandle, (IntPtr childHandle, IntPtr lParam) =>
            {
                var className = new System.Text.StringBuilder(256);
                NativeMethods.GetClassName(childHandle, className, className.Capacity);

                Log.Debug($"Found window with class name '{className}' 0x{childHandle:X}");

                if (className.ToString() == "ScreenShareVdiWindow")
                {   // We have found the teams screen sharing window
                    // do not keep searching
                    Log.Debug("Found ScreenShareVdiWindow");
                    found = true;
                    return false;
                }

                return true; // continue searching
            }, 0);

            return found;
        }

        /// <summary>
        /// Picks where to search: under the wrapper window while reparented, otherwise under each
        /// session window until the first match.
        /// </summary>
        private bool TeamsScreenShareWindowExists()
        {
            Log.Debug("Looking for Teams `ScreenShareVdiWindow` window");
            bool occurenceFound = false;
            
            if (_isReparented)
            {   // Teams renders in the window in which it was originally initiated
                // search all child windows of the wrapper window
                occurenceFound = DetectScreenShareWindowInChildren(new WindowInteropHelper(_fullScreenWindow!).Handle);
            }
            else
            {   // Except in fullscreen mode - in which case it has a chance to show somewhere else.
                // Search along all the child windows of all the session windows.
                foreach (var sessionWindow in _sessionWindows)
                {
                    if (DetectScreenShareWindowInChildren(sessionWindow.GetHwnd()))
                    {
                        occurenceFound = true;
                        break;
                    }
                }
            }

            return occurenceFound;
        }

        /// <summary>
        /// Returns true, and shows a non-modal error dialog on the dispatcher thread, only when the
        /// protocol is DCV, Teams optimization is on and a screen share window is found. Every
        /// other case returns false without searching further.
        /// </summary>
        private bool TeamsScreenSharingIsActive()
        {
            if (_protocolManager.Name != "DCV")
            {   // This check only applies to DCV
                return false;
            }

            if (!WindowsDcvProtocolAdapter.TeamsOptimizationEnabled)
            {
                return false;
            }

            if (!TeamsScreenShareWindowExists())
            {
                return false;
            }

            Log.Warning("Can't change layout if Microsoft Teams screenshare is active");
            ExecuteOnMainThread(() =>
            {
                _dialogService?.ShowDialog<TeamsFullscreenErrorDialogViewModel, ErrorDialogPresenter,
                    IErrorDialogPresenterInput, IErrorDialogPresenterOutput>(isModal: false, (vm, presenter) =>
                {
                    presenter.SetErrorContext(
                        new ErrorDialogContext(ErrorCode.FullScreenOnSelectedMonitorFail,
                            LocalizedStrings.FULLSCREEN_NOT_ALLOWED,
                            LocalizedStrings.CHANGE_LAYOUT_NOT_ALLOWED_WITH_MS_TEAMS_SHARE));
                }, coveringOverlay: false);
            });

            return true;
        }

        /// <summary>
        /// This and the next three overrides run the Teams check first and return without changing
        /// the layout when a share is active.
        /// </summary>
        public override void EnterFullScreenMode(bool forceTopologyChange = false)
        {
            if (TeamsScreenSharingIsActive())
            {
                return;
            }

            base.EnterFullScreenMode(forceTopologyChange);
        }

        public override void EnterFullScreenOnSelectedMonitorsMode(bool forceTopologyChange = false)
        {
            if (TeamsScreenSharingIsActive())
            {
                return;
            }
            
            base.EnterFullScreenOnSelectedMonitorsMode(forceTopologyChange);
        }

        public override void EnterFullScreenGivenSelectedMonitors(List<LocalScreen> screens, bool forceTopologyChange = false)
        {
            if (TeamsScreenSharingIsActive())
            {
                return;
            }
            
            base.EnterFullScreenGivenSelectedMonitors(screens, forceTopologyChange);
        }

        public override void EnterSingleWindowMode()
        {
            if (TeamsScreenSharingIsActive())
            {
                return;
            }

            // For DCV the session windows are moved back to the desktop and the wrapper is hidden
            // (close=false) before the base class rearranges them.
            if (_protocolManager.Name == "DCV")
            {
                CleanupFullScreenWindow(false);
            }

            base.EnterSingleWindowMode();
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the action has run on the UI thread, or runs it in place
        /// when already there. Any exception is only logged, so callers cannot tell whether the
        /// action completed.
        /// </summary>
        public override void ExecuteOnMainThread(Action action)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch(Exception e)
                {
                    Log.Error(e.Message + Environment.NewLine + e.StackTrace);
                }
            });
        }

        /// <summary>
        /// Disposes and drops the adapters that SetupInSession or SetupInsessionForAutoReconnect
        /// stored, then lets the base class clean up its own.
        /// </summary>
        protected override void CleanupSessionAdapters()
        {
            _keyboardHandler?.Dispose();
            _keyboardHandler = null!;

            _mouseEventHandler = null!;

            _keyboardBlocker?.Dispose();
            _keyboardBlocker = null!;

            base.CleanupSessionAdapters();
        }

        public void UpdateCursor(System.Windows.Forms.Cursor cursor)
        {
            // A null cursor leaves the current cursor on every window unchanged.
            if (cursor == null)
            {
                return;
            }

            ExecuteOnMainThread(()=> {
                foreach (var sessionWindow in _sessionWindows) 
                {
                    sessionWindow.UpdateCursor(cursor);
                }
            });
        }

        protected override void OnInSessionWindowShown()
        {
            Log.Debug("Hide Main Window.");
            Application.Current.MainWindow?.Hide();
        }

        /// <summary>
        /// Stores the input handlers that CreateSessionWindow and updateSessionWindow hand to each
        /// session window. It also takes the screen snapshot, so the first DisplaySettingsChanged
        /// compares against the layout at session start.
        /// </summary>
        public void SetupInSession(IWindowsKeyboardSyncHandler keyboardHandler, WindowsMouseEventHandler mouseEventHandler, TopologyChangedHandler topologyChangedHandler, WindowsKeyboardBlocker keyboardBlocker)
        {
            _keyboardHandler = keyboardHandler;
            _mouseEventHandler = mouseEventHandler;
            _keyboardBlocker = keyboardBlocker;
            _previousScreens = Screen.AllScreens;

            base.SetupInSession(topologyChangedHandler);
        }

        /// <summary>
        /// Same preparation as SetupInSession, but hands over to the base class's auto-reconnect
        /// setup.
        /// </summary>
        public void SetupInsessionForAutoReconnect(IWindowsKeyboardSyncHandler keyboardHandler, WindowsMouseEventHandler mouseEventHandler, TopologyChangedHandler topologyChangedHandler, WindowsKeyboardBlocker keyboardBlocker)
        {
            _keyboardHandler = keyboardHandler;
            _mouseEventHandler = mouseEventHandler;
            _keyboardBlocker = keyboardBlocker;
            _previousScreens = Screen.AllScreens;

            base.SetupInSessionForAutoReconnect(topologyChangedHandler);
        }

        private void SaveFullScreenMode(bool fullscreen)
        {
            _settingsInteractor.SaveIsWindowFullScreen(fullscreen);
        }

        #region --- dialog methods ---

        /// <summary>
        /// Closes any open dialog, which clears monitorsWindow, so CreateMonitorDisplayContent
        /// builds a fresh one with a restored selection. The dialog is then centered, made topmost
        /// and shown.
        /// </summary>
        public override void showForm()
        {
            cleanUpPopups();
            CreateMonitorDisplayContent();
            monitorsWindow!.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            
            monitorsWindow.Activate();
            monitorsWindow.Topmost = true;
            monitorsWindow.Show();
        }

        /// <summary>
        /// Close, DataContext reset and nulling run together on the dispatcher thread; the null
        /// check outside decides whether to dispatch at all.
        /// </summary>
        public override void cleanUpPopups()
        {
            Log.Info("Cleaning up popups.");
            if (monitorsWindow != null)
            {
                ExecuteOnMainThread(() =>
                {
                    monitorsWindow.Close();
                    monitorsWindow.DataContext = null;
                    monitorsWindow = null;
                });
            }
        }

        #endregion --- dialog methods ---

        /// <summary>
        /// Creates the collections on first use and a new dialog when none is loaded. It then reads
        /// the OS layout on the dialog's dispatcher, computes the virtual size, rebuilds the canvas
        /// items and restores the last saved selection. It returns the result of
        /// LoadLastAppliedMonitorSelection, or false when no monitors were found, in which case the
        /// items are left untouched.
        /// </summary>
        private bool CreateMonitorDisplayContent()
        {
            if (Monitors == null)
            {
                Monitors = new ObservableCollection<MonitorCanvasItem>();
            }

            if (selectedMonitors == null)
            {
                selectedMonitors = new HashSet<MonitorCanvasItem>();
            }

            if (monitorsWindow == null || !monitorsWindow.IsLoaded)
            {
                cleanUpPopups();
                monitorsWindow = new MonitorsWindow();
                monitorsWindow!.DataContext = this;
            }

            var isConsistent = false;
            //This code must run in InSession Thread.
            monitorsWindow!.Dispatcher.Invoke(() =>
            {
                List<MonitorWrapper>? current = GetCurrentOSDesktopLayout();

                if (current.Count < 1)
                {
                    Log.Debug("No monitors to display.");
                    return false;
                }

                VirtualSize = CalculateVirtualSize(current);

                createMonitorCanvasItems(current!);

                isConsistent = LoadLastAppliedMonitorSelection();
                return isConsistent;
            });

            return isConsistent;
        }

        /// <summary>
        /// Numbers the items from 1 in OS order, and that Number later serves as the adjacencyList
        /// index. The label falls back to "Internal Display" when there is no friendly name, for
        /// example "Internal Display (1920x1080)". The adjacency list is built only after every
        /// item has been added.
        /// </summary>
        private void createMonitorCanvasItems(List<MonitorWrapper> monitorsLayout)
        {
            Monitors.Clear();
            for (int i = 0; i < monitorsLayout.Count; ++i)
            {
                MonitorWrapper monitor = monitorsLayout[i];

                string monitorLabel = "Internal Display";
                if(!string.IsNullOrEmpty(monitor.FriendlyName))
                {
                    monitorLabel = monitor.FriendlyName;
                }
                string monitorButtonLabel = $"{monitorLabel} ({monitor.Width}x{monitor.Height})";
                var monitorCanvasItem = new MonitorCanvasItem(monitorButtonLabel, monitor, i + 1);
                // Keeps selectedMonitors in step with each item's IsSelected, enables Apply while
                // at least one monitor is selected, and re-evaluates which monitors may be
                // toggled.
                monitorCanvasItem.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(MonitorCanvasItem.IsSelected))
                    {
                        if (monitorCanvasItem.IsSelected)
                        {
                            selectedMonitors.Add(monitorCanvasItem);
                        }
                        else
                        {
                            selectedMonitors.Remove(monitorCanvasItem);
                        }

                        monitorsWindow.applyButton.IsEnabled = selectedMonitors.Count > 0;
                        AssertAdjacency();
                    }
                };
                Monitors.Add(monitorCanvasItem);
            }
            CreateAdjacencyList();
        }

        /// <summary>
        /// Enabling rules: with nothing selected every monitor is enabled; otherwise only monitors
        /// adjacent to a selected one are, and selected monitors count as adjacent to themselves.
        /// With more than two selected, a selected monitor stays enabled only if the others remain
        /// connected without it. Example: monitors 1-2-3 in a row, all selected: removing 2 leaves
        /// {1,3} disconnected, so 2 is disabled while 1 and 3 stay enabled.
        /// </summary>
        private void AssertAdjacency()
        {
            foreach (var monitor in Monitors)
            {
                monitor.IsEnabled = selectedMonitors.Count == 0;
            }
            foreach (var monitor in selectedMonitors)
            {
                foreach (var adjacent in adjacencyList[monitor.Number - 1])
                {
                    adjacent.IsEnabled = true;
                }
            }
            if (selectedMonitors.Count > 2)
            {
                foreach (var monitor in selectedMonitors)
                {
                    var remainingSelectedMonitors = new HashSet<MonitorCanvasItem>(selectedMonitors);
                    remainingSelectedMonitors.Remove(monitor);
                    monitor.IsEnabled = IsConnectedComponent(remainingSelectedMonitors);
                }
            }
        }

        /// <summary>
        /// Clears every selection and disables Apply, then compares the saved layout
        /// (space-separated "X,Y,W,H" tokens) with the current monitors. It reselects saved
        /// monitors only if the token set has the same count and contains every current monitor.
        /// selectedMonitors is refilled by the items' PropertyChanged handlers, not here. With no
        /// saved layout the result stays true and nothing is selected.
        /// </summary>
        public bool LoadLastAppliedMonitorSelection()
        {
            selectedMonitors.Clear();
            foreach (var monitor in Monitors)
            {
                monitor.IsEnabled = true;
                monitor.IsSelected = false;
            }
            monitorsWindow.applyButton.IsEnabled = false;

            var isMonitorConfigFromPreviousSession = true;

            var layout = _settingsInteractor.LoadLatestOSDesktopLayout();
            if (!string.IsNullOrEmpty(layout))
            {
                // Token sets collapse duplicates, so two identical saved rectangles count once in
                // the comparison below.
                var lastOsDesktopLayout = new HashSet<string>(layout.Split(' '));
                if (lastOsDesktopLayout.Count != Monitors.Count)
                {
                    isMonitorConfigFromPreviousSession = false;
                }

                if (isMonitorConfigFromPreviousSession)
                {
                    foreach (var monitor in Monitors)
                    {
                        // Example: a 1920x1080 monitor placed right of the origin monitor gives
                        // the token "1920,0,1920,1080"; SaveLatestMonitorConfig writes the same
                        // format.
                        var metaData = $"{monitor.Monitor.X},{monitor.Monitor.Y},{monitor.Monitor.Width},{monitor.Monitor.Height}";
                        if (!lastOsDesktopLayout.Contains(metaData))
                        {
                            isMonitorConfigFromPreviousSession = false;
                            break;
                        }
                    }
                }

                if (isMonitorConfigFromPreviousSession)
                {
                    var lastMonitorConfig = _settingsInteractor.LoadSelectedMonitors();

                    if (lastMonitorConfig != null)
                    {
                        var lastMonitorConfigSelected = new HashSet<string>(lastMonitorConfig.Split(' '));
                        foreach (var monitor in Monitors) 
                        {
                            var metaData = $"{monitor.Monitor.X},{monitor.Monitor.Y},{monitor.Monitor.Width},{monitor.Monitor.Height}";
                            if(lastMonitorConfigSelected.Contains(metaData))
                            {
                                monitor.IsSelected = true;
                            }
                        }
                    }
                }
            }

            return isMonitorConfigFromPreviousSession;
        }

        /// <summary>
        /// Breadth-first search from an arbitrary first member, following only adjacency edges
        /// between members of the given set, and tracking visits by Number. The set is connected
        /// when every member was reached. The set must not be empty, because First throws on an
        /// empty set; AssertAdjacency passes at least two members.
        /// </summary>
        private bool IsConnectedComponent(HashSet<MonitorCanvasItem> monitors)
        {
            var visited = new HashSet<int>();
            var queue = new Queue<MonitorCanvasItem>();
            visited.Add(monitors.First().Number);
            queue.Enqueue(monitors.First());
            while (queue.Any())
            {
                var monitor = queue.Dequeue();

                // Find all adjacent monitors
                foreach (var adjacent in monitors)
                {
                    if (!visited.Contains(adjacent.Number) && adjacencyList[monitor.Number - 1].Contains(adjacent))
                    {
                        visited.Add(adjacent.Number);
                        queue.Enqueue(adjacent);
                    }
                }
            }

            return monitors.Count == visited.Count;
        }

        /// <summary>
        /// Compares every pair of monitors, including each with itself, so the lists are symmetric
        /// and self-inclusive and the cost is quadratic in the monitor count.
        /// </summary>
        private void CreateAdjacencyList()
        {
            adjacencyList = new List<HashSet<MonitorCanvasItem>>();
            for (int i = 0; i < Monitors.Count; i++)
            {
                adjacencyList.Add(new HashSet<MonitorCanvasItem>());
            }
            foreach (var monitor1 in Monitors)
            {
                foreach (var monitor2 in Monitors)
                {
                    if (AreAdjacent(monitor1.Monitor, monitor2.Monitor))
                    {
                        adjacencyList[monitor1.Number - 1].Add(monitor2);
                    }
                }
            }
        }

        /// <summary>
        /// Treats rectangles as adjacent when they overlap or touch, edges and corners included,
        /// because only strict gaps are rejected. Example: A spans X 0..1920 and B starts at X
        /// 1920; leftB &gt; rightA is 1920 &gt; 1920, which is false, so they are adjacent. The
        /// unsigned values are non-negative because GetCurrentOSDesktopLayout shifts the layout.
        /// </summary>
        private bool AreAdjacent(MonitorWrapper a, MonitorWrapper b)
        {
            uint leftA = a.X;
            uint topA = a.Y;
            uint rightA = a.X + a.Width;
            uint bottomA = a.Y + a.Height;
            uint leftB = b.X;
            uint topB = b.Y;
            uint rightB = b.X + b.Width;
            uint bottomB = b.Y + b.Height;

            if (leftA > rightB || leftB > rightA)
            {
                return false;
            }

            if (topA > bottomB || topB > bottomA)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts from an empty Rect at the origin, so the union always includes (0,0) and the size
        /// runs from the origin to the farthest edge. Example: two 1920x1080 monitors side by side
        /// give 3840x1080.
        /// </summary>
        public Size CalculateVirtualSize(List<MonitorWrapper> monitors)
        {
            Rect boundingRectangle = new Rect();
            foreach (var monitor in monitors)
            {
                boundingRectangle = Rect.Union(boundingRectangle, new Rect(
                                                      monitor.X,
                                                      monitor.Y,
                                                      monitor.Width,
                                                      monitor.Height
                                                  ));
            }
            return new Size(boundingRectangle.Width, boundingRectangle.Height);
        }

        /// <summary>
        /// Load the information about the current monitors from the operating system.
        /// </summary>
        /// <returns>The list of monitors as provided by the operating system.</returns>
        public List<MonitorWrapper> GetCurrentOSDesktopLayout()
        {
            var localizedMonitors = new List<MonitorWrapper>();
            // Negative minimum coordinates become offsets that shift the whole layout so its left
            // and top edges start at 0; non-negative minimums leave it unshifted.
            var xOffset = Screen.AllScreens.Min(x => x.Bounds.X);
            var yOffset = Screen.AllScreens.Min(x => x.Bounds.Y);
            xOffset = xOffset < 0 ? -xOffset : 0;
            yOffset = yOffset < 0 ? -yOffset : 0;

            // Calculate primary screen DPI
            PresentationSource.FromVisual(Application.Current.MainWindow);
            // One scale per axis taken from the primary screen is applied to every monitor.
            // Example: Bounds width 2880 against PrimaryScreenWidth 1920 gives 1.5, so a monitor
            // at X -1920 with width 1920 (xOffset 1920) becomes X 0, width 1280.
            double scaling = Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;
            double dpiHeightFactor = Screen.PrimaryScreen.Bounds.Height / SystemParameters.PrimaryScreenHeight;

            var allScreens = Screen.AllScreens;
            for (var i = 0; i < Screen.AllScreens.Length; ++i)
            {
                try
                {
                    var screen = allScreens[i];
                    var vmonitor = new MonitorWrapper(
                        screen.DeviceName,
                        ViewerWPF.MonitorFriendlyNamer.DeviceFriendlyName(screen),
                        (uint)(screen.Bounds.Width / scaling),
                        (uint)(screen.Bounds.Height / dpiHeightFactor),
                        (uint)((screen.Bounds.X + xOffset) / scaling),
                        (uint)((screen.Bounds.Y + yOffset) / dpiHeightFactor),
                        screen.Primary,
                        96)
                    {
                        LocalScreen = screen
                    };
                    localizedMonitors.Add(vmonitor);
                }
                catch (Exception e)
                {
                    // A monitor that cannot be built is logged and left out, so the list can be
                    // shorter than the screen count, or empty.
                    Log.Error($"Unable to create monitor: {e.Message}");
                }
            }

            return localizedMonitors;
        }

        /// <summary>
        /// Each LocalScreen gets its position in Screen.AllScreens as its index and moves to the
        /// front if primary. Orientation is portrait only when height exceeds width, so a square
        /// screen counts as landscape.
        /// </summary>
        public override List<LocalScreen> GetScreens()
        {
            var screens = new List<LocalScreen>();
            for (var i = 0; i < Screen.AllScreens.Length; ++i)
            {
                var screen = Screen.AllScreens[i];
                var localScreen = new LocalScreen(
                    screen.Bounds, i, screen.Primary,
                    screen.Bounds.Width >= screen.Bounds.Height ? ScreenRotation.Landscape : ScreenRotation.Portrait);

                if (screen.Primary)
                {
                    screens.Insert(0, localScreen);
                }
                else
                {
                    screens.Add(localScreen);
                }
            }
            return screens;
        }

        /// <summary>
        /// Built from the selection dialog. The index given to each LocalScreen is the canvas
        /// item's 1-based Number, and the order follows set enumeration except that the primary
        /// screen is moved to the front.
        /// </summary>
        private List<LocalScreen> GetSelectedScreens()
        {
            var screens = new List<LocalScreen>();
            foreach (MonitorCanvasItem monitor in selectedMonitors)
            {
                var screen = monitor.Monitor.LocalScreen;
                var localScreen = new LocalScreen(
                    screen.Bounds, monitor.Number, screen.Primary,
                    screen.Bounds.Width >= screen.Bounds.Height ? ScreenRotation.Landscape : ScreenRotation.Portrait);

                if (screen.Primary)
                {
                    screens.Insert(0, localScreen);
                }
                else
                {
                    screens.Add(localScreen);
                }
            }
            return screens;
        }

        /// <summary>
        /// Stores both the full current layout and the selected subset in the "X,Y,W,H" token
        /// format that LoadLastAppliedMonitorSelection compares against.
        /// </summary>
        private void SaveLatestMonitorConfig()
        {
            var list = new List<string>();
            foreach (var monitor in Monitors)
            {
                list.Add($"{monitor.Monitor.X},{monitor.Monitor.Y},{monitor.Monitor.Width},{monitor.Monitor.Height}");
            }
            _settingsInteractor.SaveLatestOSDesktopLayout(string.Join(" ", list));

            list.Clear();
            foreach (var monitor in selectedMonitors)
            {
                list.Add($"{monitor.Monitor.X},{monitor.Monitor.Y},{monitor.Monitor.Width},{monitor.Monitor.Height}");
            }
            _settingsInteractor.SaveSelectedMonitors(string.Join(" ", list));
        }

        /// <summary>
        /// Saves the layout and selection before closing the dialog and switching modes, so a later
        /// recovery can restore this choice. Any failure is logged and reported as an
        /// ApplyFullScreenOnSelectedMonitors metric instead of propagating.
        /// </summary>
        private void PrepareFullScreenOnSelectedMonitors()
        {
            try
            {
                SaveLatestMonitorConfig();

                monitorsWindow!.Close();

                EnterFullScreenGivenSelectedMonitors(GetSelectedScreens());
            }
            catch (Exception e)
            {
                Log.Error($"Entering preparing full screen on selected monitors: {e.Message}");
                Metric.Emit(Operation.ApplyFullScreenOnSelectedMonitors, MetricResult.ExceptionFailure,
                    new KeyValuePair<Dimension, string>(Dimension.ErrorContext, e.Message));
            }
        }

        /// <summary>
        /// Reapplies the saved selection when the saved layout matches the current monitors. When
        /// nothing was saved, the result is true with no selection, so nothing happens. A mismatch
        /// falls back to single window mode.
        /// </summary>
        public override void recoverFullScreenOnSelectedMonitorsMode()
        {
            if (CreateMonitorDisplayContent())
            {
                var screens = GetSelectedScreens();
                if (screens.Count >= 1)
                {
                    EnterFullScreenGivenSelectedMonitors(screens);
                }
            }
            else
            {
                EnterSingleWindowMode();
            }
        }

        // Overriden from base
        protected override void CreateSessionWindow(WindowPosition windowPosition)
        {
            // No session window is created without a settings adapter, nor once the count reaches
            // the adapter's MaxNumberOfScreens.
            if (_protocolManager.SettingsAdapter == null)
            {
                return;
            }

            if (_sessionWindows.Count >= _protocolManager.SettingsAdapter.MaxNumberOfScreens)
            {
                return;
            }

            // The menu output is cast to the concrete MenuCoordinator, so any other implementation
            // throws here.
            var window = new SessionWindow((MenuCoordinator)_menuCoordinator, _mouseEventHandler, _keyboardHandler, _topologyChangedHandler, _focusEvent, this);

            // NOTE: Using SessionWindow::Position() here fails, but without an error,
            // so instead subscribing to the load event and using its handler to set
            // the initial position.
            if (!windowPosition.Position.IsEmpty)
            {
                window.Loaded += (sender, args) => window.SetPosition(windowPosition);
            }

            _sessionWindows.Add(window);
            window.Show();
        }

        protected override void updateSessionWindow()
        {
            // Hands the current handlers, which may have been replaced since the windows were
            // created, to every existing session window.
            foreach (var window in _sessionWindows)
            {
                window.UpdateWindow(_mouseEventHandler, _keyboardHandler, _topologyChangedHandler, _focusEvent);
            }
        }

        /// <summary>
        /// Sends ctrl-alt-del key sequence.
        /// </summary>
        public void SendCtrlAltDelete()
        {
            // The registered handler runs even when no keyboard handler is available.
            ctrlAltDelHanlder?.Invoke();

            if (_keyboardHandler == null)
            {
                Log.Warning("Unable to send Ctrl Alt Delete - No keyboard handler to use");
                return;
            }

            // Presses Alt, Ctrl and Delete in that order, then releases them in reverse order.
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.LMenu, true);
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.LControlKey, true);
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.Delete, true);
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.Delete, false);
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.LControlKey, false);
            _keyboardHandler.SendVirtualKey(System.Windows.Forms.Keys.LMenu, false);
        }

        /// <summary>
        /// A hidden wrapper counts as not reparented, so a hidden one left by
        /// CleanupFullScreenWindow(false) allows reparenting again.
        /// </summary>
        private bool _isReparented => _fullScreenWindow != null && _fullScreenWindow.IsVisible;

        /// <summary>
        /// Does nothing when already in the requested state; a request for false only returns the
        /// windows to the desktop. A request for true builds a borderless wrapper that covers the
        /// union of the session windows' screen rectangles and clips it to their combined region.
        /// Each session window is then made a WS_CHILD of the wrapper at its same screen position.
        /// Example: windows at (0,0)-(1920,1080) and (1920,0)-(3840,1080) give a 3840x1080 wrapper
        /// at (0,0).
        /// </summary>
        public void HandleReparenting(bool toMultipleScreens)
        {
            if (_isReparented == toMultipleScreens)
            {
                return;
            }

            if (_sessionWindows == null)
            {
                Log.Warning("HandleReparenting called without session windows");
                return;
            }

            if (!toMultipleScreens)
            {
                CleanupFullScreenWindow(false);
                return;
            }

            //
            // Create a top-level full screen window wrapper...
            //
            Log.Info("Creating top-level window wrapper");

            // Clean up....
            _fullScreenWindow?.Close();

            // Sentinels so the first successfully read rectangle sets all four extents; windows
            // whose rectangle cannot be read are skipped.
            var left = Int32.MaxValue;
            var top = Int32.MaxValue;
            var right = Int32.MinValue;
            var bottom = Int32.MinValue;

            // Get the extents of the desired fullscreen window...
            foreach (var sessionWindow in _sessionWindows)
            {
                if (!NativeMethods.GetWindowRect(new WindowInteropHelper(sessionWindow).Handle, out var rect))
                {
                    Log.Warning($"Cannot get rectangle of session window, error={Marshal.GetLastWin32Error()}");
                    continue;
                }

                left = Math.Min(left, rect.Left);
                top = Math.Min(top, rect.Top);
                right = Math.Max(right, rect.Right);
                bottom = Math.Max(bottom, rect.Bottom);
            }

            //
            // Create the regions to be occupied by the session windows with respect
            // to the origin of the wrapper window.
            //
            var combinedRegion = NativeMethods.CreateRectRgn(0, 0, 0, 0);

            // With no session windows the combination is marked failed and no region is applied
            // later.
            var regionCombinationSuccessful =_sessionWindows.Count > 0;
            if (regionCombinationSuccessful)
            {
                foreach (var sessionWindow in _sessionWindows)
                {
                    if (!NativeMethods.GetWindowRect(new WindowInteropHelper(sessionWindow).Handle, out var rect))
                    {
                        Log.Warning($"Cannot get rectangle of session window, error={Marshal.GetLastWin32Error()}");
                        regionCombinationSuccessful = false;
                        break;
                    }

                    var region = NativeMethods.CreateRectRgn(
                        rect.Left - left,
                        rect.Top - top,
                        rect.Right - left,
                        rect.Bottom - top);

                    // The union is written back into combinedRegion, so each source region can be
                    // deleted at once; CombineRgn returns 0 on error.
                    var combined = NativeMethods.CombineRgn(combinedRegion, combinedRegion, region, 2/*RGN_OR*/);
                    NativeMethods.DeleteObject(region);
                    if (combined == 0)
                    {
                        Log.Warning("Cannot combine window regions");
                        regionCombinationSuccessful = false;
                        break;
                    }
                }
            }

            try
            {
                // WPF sizes are device-independent units while the extents are pixels from
                // GetWindowRect; the MoveWindow call after Show places the wrapper with the exact
                // pixel rectangle.
                _fullScreenWindow = new Window
                {
                    Title = _sessionWindows[0].Title,
                    Left = left,
                    Top = top,
                    Width = right - left,
                    Height = bottom - top,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    WindowState = WindowState.Normal
                };
            }
            catch (Exception ex)
            {
                Log.Warning("Cannot create full-screen wrapper, ex=" + ex.Message);
                _fullScreenWindow = null;
                // The region was never handed to a window, so it is deleted here to free the GDI
                // object.
                NativeMethods.DeleteObject(combinedRegion);
                return;
            }

            try
            {
                // The window must be shown before WindowInteropHelper can return a non-zero handle
                // for the Win32 calls that follow.
                _fullScreenWindow.Show();
            }
            catch (InvalidOperationException ex)
            {
                Log.Warning("Cannot show full-screen wrapper, ex=" + ex.Message);
                _fullScreenWindow.Close();
                _fullScreenWindow = null;
                NativeMethods.DeleteObject(combinedRegion);
                return;
            }

            var fullScreenWindowHwnd = new WindowInteropHelper(_fullScreenWindow).Handle;

            Log.Debug($"Full screen wrapper x={left} y={top} w={right - left} h={bottom - top}");

            //
            // Set the regions for each session window...
            //
            if (regionCombinationSuccessful)
            {
                // After a successful SetWindowRgn the system owns the region, so it is deleted
                // only when the call fails.
                if (NativeMethods.SetWindowRgn(fullScreenWindowHwnd, combinedRegion, true) == 0)
                {
                    Log.Warning("Cannot set window region on the wrapper");
                    NativeMethods.DeleteObject(combinedRegion);
                }
            }
            else
            {
                // the system owns only a region it set on a window
                NativeMethods.DeleteObject(combinedRegion);
            }

            if (!NativeMethods.MoveWindow(fullScreenWindowHwnd, left, top, right - left, bottom - top, false))
            {
                Log.Warning("Cannot move or resize full screen wrapper");
            }

            //
            // Reparent session window....
            //
            foreach (var sessionWindow in _sessionWindows)
            {
                // The screen rectangle is read before SetParent and then converted into wrapper
                // client coordinates, so each window keeps its on-screen position after
                // reparenting.
                var sessionWindowHwnd = sessionWindow.GetHwnd();

                if (!NativeMethods.GetWindowRect(sessionWindowHwnd, out var rect))
                {
                    Log.Warning("Cannot get rectangle of session window, skip reparenting, error=" + $"{Marshal.GetLastWin32Error()}");
                    continue;
                }

                NativeMethods.POINT minPos = new NativeMethods.POINT() { X = rect.Left, Y = rect.Top };
                NativeMethods.POINT maxPos = new NativeMethods.POINT() { X = rect.Right, Y = rect.Bottom };

                if (NativeMethods.SetParent(sessionWindowHwnd, fullScreenWindowHwnd) == IntPtr.Zero)
                {
                    Log.Warning($"Could not reparent session window to full screen wrapper, error={Marshal.GetLastWin32Error()}");
                    continue;
                }

                // Uses non-short-circuit & so that both conversions and the move are all attempted
                // even if one of them fails.
                if (!(NativeMethods.ScreenToClient(fullScreenWindowHwnd, ref minPos) &
                    NativeMethods.ScreenToClient(fullScreenWindowHwnd, ref maxPos) &
                    NativeMethods.MoveWindow(sessionWindowHwnd, minPos.X, minPos.Y, maxPos.X-minPos.X, maxPos.Y-minPos.Y, false)))
                {
                    Log.Warning("Cannot move session window to its original pre-reparenting position");
                }

                var windowStyle = NativeMethods.GetWindowLong(sessionWindowHwnd, NativeMethods.GWL_STYLE);
                windowStyle |= NativeMethods.WS_CHILD;
                // Adding WS_CHILD after SetParent makes the session window a true child of the
                // wrapper; CleanupFullScreenWindow removes the bit again.
                var previousWindowStyle = NativeMethods.SetWindowLong(sessionWindowHwnd, NativeMethods.GWL_STYLE, windowStyle);

                Log.Debug($"Previous style of session window 0x{sessionWindowHwnd:X} was 0x{previousWindowStyle:X}, new is 0x{windowStyle:X}");
            }

            _fullScreenWindow.Activate();
        }

        /// <summary>
        /// Reverses HandleReparenting: WS_CHILD is cleared before each window is returned to the
        /// desktop, since a zero parent handle means the desktop. close=true closes the wrapper and
        /// releases it; close=false only hides it, which ends _isReparented while keeping the
        /// object.
        /// </summary>
        private void CleanupFullScreenWindow(bool close)
        {
            if (_fullScreenWindow == null)
            {
                return;
            }

            //
            // Re-parent session windows back onto desktop...
            //
            Log.Info("Removing top-level window wrapper");

            if (_sessionWindows == null)
            {
                Log.Warning("CleanupFullScreenWindow invoked without session windows, skipping reparenting to desktop");
            }
            else
            {
                foreach (var sessionWindow in _sessionWindows)
                {
                    IntPtr hwnd = sessionWindow.GetHwnd();

                    uint windowStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_STYLE);
                    windowStyle &= ~NativeMethods.WS_CHILD;
                    var previousWindowStyle = NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_STYLE, windowStyle);

                    Log.Debug($"Previous style of session window 0x{hwnd:X} was 0x{previousWindowStyle:X}, new is 0x{windowStyle:X}");

                    if (NativeMethods.SetParent(hwnd, IntPtr.Zero) == IntPtr.Zero)
                    {
                        Log.Warning($"Could not reparent session window to desktop, error={Marshal.GetLastWin32Error()}");
                    }
                }
            }

            if (close)
            {
                _fullScreenWindow.Close();
                _fullScreenWindow = null;
            }
            else
            {
                _fullScreenWindow.Hide();
            }
        }

        /// <summary>
        /// Redraws every session window, not only the one that was activated.
        /// </summary>
        public void HandleWindowActivated()
        {
            foreach (var sessionWindow in _sessionWindows)
            {
                sessionWindow.Redraw();
            }
        }
        
        /// <summary>
        /// Gives a newly created add-in window the first session window as owner. With no session
        /// windows the owner stays null after the reset, replacing the previous Windows Forms
        /// owner.
        /// </summary>
        private void OnAddInWindowCreated(object sender, AddInWindowCreatedEventArgs e)
        {
            if (e?.Window is Window window)
            {
                window.Owner = null; // owner is a windows forms window, set to an invalid owner
                foreach(var sessionWindow in _sessionWindows)
                {
                    window.Owner = sessionWindow;
                    break;
                }
            }
        }

        /// <summary>
        /// For the active session window only: in any full-screen mode the overlay menu is opened
        /// first and then searched, otherwise the docked session menu is used. Focus goes to the
        /// first item, which is assumed to be a MenuItem.
        /// </summary>
        public void FocusEscapeSession()
        {
            Log.Info("Sending focus out of session to client menu");
            foreach (var sessionWindow in _sessionWindows)
            {
                if (sessionWindow.IsActive)
                {
                    Menu MenuPanel;
                    if (_settingsInteractor.IsWindowFullScreen || _settingsInteractor.IsWindowFullScreenSingleMonitor || _settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
                    {
                        sessionWindow.overlayWindow.ToggleScreenMenu(true);
                        MenuPanel = (Menu)sessionWindow.overlayWindow.MainGrid.FindName("FullScreenMenu");
                    }
                    else
                    {
                        MenuPanel = (Menu)sessionWindow.MainDock.FindName("SessionMenuPanel");
                    }

                    if (MenuPanel != null && MenuPanel.HasItems)
                    {
                        ((MenuItem)MenuPanel.Items.GetItemAt(0)).Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Windows are minimized even when EnterSingleWindowMode returned early because a Teams
        /// share was active.
        /// </summary>
        public void MinimizedClient()
        {
            Log.Info("Enter single window mode and minimized");

            EnterSingleWindowMode();

            foreach (var sessionWindow in _sessionWindows)
            {
                sessionWindow.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        /// <summary>
        /// Looks up the same menus as FocusEscapeSession without opening the overlay, and reports
        /// true only if the active window's menu is visible and holds focus or keyboard focus, on
        /// itself or within.
        /// </summary>
        public bool IsMenuActive()
        {
            foreach (var sessionWindow in _sessionWindows)
            {
                if (sessionWindow.IsActive)
                {
                    Menu MenuPanel;
                    if (_settingsInteractor.IsWindowFullScreen || _settingsInteractor.IsWindowFullScreenSingleMonitor || _settingsInteractor.IsWindowFullScreenOnSelectedMonitors)
                    {
                        MenuPanel = (Menu)sessionWindow.overlayWindow.MainGrid.FindName("FullScreenMenu");
                    }
                    else
                    {
                        MenuPanel = (Menu)sessionWindow.MainDock.FindName("SessionMenuPanel");
                    }

                    if (MenuPanel != null && MenuPanel.IsVisible)
                    {
                        if (MenuPanel.IsFocused || MenuPanel.IsKeyboardFocused || MenuPanel.IsKeyboardFocusWithin)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public string GetCurrentProtocolName() => _protocolManager.Name;

        /// <summary>
        /// Menu action entry points that run the base class toggles directly.
        /// </summary>
        void IToggleFullScreenMenuAction.ToggleFullScreenMode()
        {
            base.ToggleFullScreenMode();
        }

        void IToggleFullScreenOnSelectedMonitorsMenuAction.ToggleFullScreenOnSelectedMonitorsMode()
        {
            base.ToggleFullScreenOnSelectedMonitorsMode();
        }
    }
}
