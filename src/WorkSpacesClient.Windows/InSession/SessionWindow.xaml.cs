/*
 * Code-behind of the window that shows one workspace screen. The protocol side writes pixels into
 * a WriteableBitmap through GetImageBuffer and then calls RefreshScreen to mark changed areas;
 * ResetImageSource must run first, after AgentPerceivedDimension is set, or there is no buffer.
 * Keyboard and mouse input is converted to device pixels relative to the image and passed to the
 * handlers set through UpdateWindow. Full-screen mode removes the border and moves the menu into
 * an owned overlay window kept centred at the top. A close by the user is cancelled and turned
 * into a disconnect, while CloseWindow really closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32.SafeHandles;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.WindowManager;
using WorkSpacesClient.Windows.InSession.Keyboard;
using WorkSpacesClient.Windows.InSession.Mouse;
using WorkSpacesClient.Windows.UseCases.MenuUseCase;
using WorkSpacesClient.Windows.WindowManager;
using DrawingRectangle = System.Drawing.Rectangle;
using MouseButtonChanged = WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged;

namespace WorkSpacesClient.Windows.InSession
{
    /// <summary>
    /// A window that shows one screen of the workspace: the protocol draws into its image buffer (or, for DCV, into
    /// its content control), and its keyboard and mouse input go to the workspace.
    /// </summary>
    public partial class SessionWindow : Window, ISessionWindow
    {
        private readonly MenuCoordinator _menuCoordinator;
        private readonly WpfWindowManager _windowManager;
        private WindowsMouseEventHandler _mouseEventHandler;
        private IWindowsKeyboardSyncHandler _keyboardHandler;
        private TopologyChangedHandler _topologyChangedHandler;
        private FocusEvent _focusEvent;
        private WriteableBitmap _bitmap;
        /// <summary>
        /// Guards SetFullScreen against repeated calls and tells PlaceOverlay and OnMouseMove
        /// whether the overlay is in use.
        /// </summary>
        private bool _isFullScreen;
        /// <summary>
        /// Set only by CloseWindow; while it is false, OnClosing cancels the close and disconnects
        /// instead.
        /// </summary>
        private bool _closingByManager;
        /// <summary>
        /// Normal-window bounds and state saved on entering full screen, so leaving it puts the
        /// window back where it was.
        /// </summary>
        private Rect _restoreBounds;
        private WindowState _restoreState;

        /// <summary>
        /// Owned by this window and set to null once this window has closed, which is why it is
        /// used with ?. throughout.
        /// </summary>
        public SessionOverlayWindow overlayWindow;

        public SessionWindow(MenuCoordinator menuCoordinator,
            WindowsMouseEventHandler mouseEventHandler,
            IWindowsKeyboardSyncHandler keyboardHandler,
            TopologyChangedHandler topologyChangedHandler,
            FocusEvent focusEvent,
            WpfWindowManager windowManager)
        {
            InitializeComponent();

            _menuCoordinator = menuCoordinator;
            _windowManager = windowManager;
            // Handlers go through UpdateWindow so the constructor and later updates share one
            // assignment path; any of them may be null, and then that input is not forwarded.
            UpdateWindow(mouseEventHandler, keyboardHandler, topologyChangedHandler, focusEvent);

            overlayWindow = new SessionOverlayWindow();
            // Owner is assigned only once this window has its native handle; an owned overlay
            // stays above this window and minimizes and closes with it.
            SourceInitialized += (sender, args) => overlayWindow.Owner = this;
            _menuCoordinator?.RegisterWindow(this, true);

            Activated += OnActivated;
            Deactivated += OnDeactivated;
            LocationChanged += (sender, args) => OnMovedOrResized();
            SizeChanged += (sender, args) => OnMovedOrResized();
            Closing += OnClosing;
            Closed += OnClosed;

            // Preview events run before the controls in the window handle the keys, so keystrokes
            // reach the workspace even when a child element has focus.
            PreviewKeyDown += OnKeyChanged;
            PreviewKeyUp += OnKeyChanged;
            SessionGrid.MouseMove += OnMouseMove;
            SessionGrid.MouseDown += OnMouseButton;
            SessionGrid.MouseUp += OnMouseButton;
            SessionGrid.MouseWheel += OnMouseWheel;
            // Leaving the grid releases buttons still held in the workspace, unless the grid has
            // captured the mouse.
            SessionGrid.MouseLeave += (sender, args) => ReleaseMouseButtons(args);
        }

        /// <summary>
        /// Size of the workspace screen in device pixels; it sizes the bitmap in ResetImageSource
        /// and is passed with every mouse event.
        /// </summary>
        public DrawingRectangle AgentPerceivedDimension { get; set; }

        public ContentControl GetContentControl() => SessionContent;

        public IntPtr GetHwnd() => new WindowInteropHelper(this).Handle;

        /// <summary>
        /// Replaces all four handlers at once; a handler passed as null turns off that kind of
        /// forwarding.
        /// </summary>
        public void UpdateWindow(WindowsMouseEventHandler mouseEventHandler,
            IWindowsKeyboardSyncHandler keyboardHandler,
            TopologyChangedHandler topologyChangedHandler,
            FocusEvent focusEvent)
        {
            _mouseEventHandler = mouseEventHandler;
            _keyboardHandler = keyboardHandler;
            _topologyChangedHandler = topologyChangedHandler;
            _focusEvent = focusEvent;
        }

        public void UpdateCursor(System.Windows.Forms.Cursor cursor)
        {
            // The handle is wrapped as borrowed so WPF does not destroy it, which means the
            // WinForms cursor must stay alive for as long as the grid shows it.
            SessionGrid.Cursor = CursorInteropHelper.Create(new BorrowedCursorHandle(cursor.Handle));
        }

        public Topology GetTopology()
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            // PointToScreen needs the grid to be connected to a presentation source; before that,
            // the window's Left and Top are scaled to pixels instead, which leaves out the offset
            // of the title bar and border.
            var origin = PresentationSource.FromVisual(SessionGrid) != null
                ? SessionGrid.PointToScreen(new System.Windows.Point(0, 0))
                : new System.Windows.Point(Left * dpi.DpiScaleX, Top * dpi.DpiScaleY);
            // Size in device pixels: an 800 by 600 grid at 150% scaling gives 1200 by 900.
            var width = (int)Math.Round(SessionGrid.ActualWidth * dpi.DpiScaleX);
            var height = (int)Math.Round(SessionGrid.ActualHeight * dpi.DpiScaleY);
            // Rotation is inferred from the shape alone: a width of at least the height is
            // Landscape, so a square area also counts as Landscape, and the flipped orientations
            // never come out of here.
            return new Topology
            {
                ScreenArea = new DrawingRectangle((int)Math.Round(origin.X), (int)Math.Round(origin.Y), width, height),
                IsPrimary = System.Windows.Forms.Screen.FromHandle(GetHwnd()).Primary,
                DpiX = dpi.DpiScaleX,
                DpiY = dpi.DpiScaleY,
                Rotation = width >= height ? ScreenRotation.Landscape : ScreenRotation.Portrait
            };
        }

        public void SetFullScreen(bool fullScreen)
        {
            // Repeated calls in the current mode do nothing, so the saved restore bounds are never
            // overwritten by full-screen ones.
            if (fullScreen == _isFullScreen)
            {
                return;
            }

            _isFullScreen = fullScreen;
            if (fullScreen)
            {
                _restoreState = WindowState;
                // When the window is maximized or minimized its own Left, Top, Width and Height
                // are not the normal bounds, so RestoreBounds is saved instead.
                _restoreBounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
                // Back to Normal before the border is removed; the full-screen size itself is not
                // set in this method.
                WindowState = WindowState.Normal;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                SessionMenuPanel.Visibility = Visibility.Collapsed;
                // The overlay is shown before PlaceOverlay, which reads its ActualWidth; before
                // the first show that width is zero.
                overlayWindow?.Show();
                PlaceOverlay();
                return;
            }

            // The menu is collapsed first so it starts hidden the next time full screen is
            // entered.
            overlayWindow?.ToggleScreenMenu(false);
            overlayWindow?.Hide();
            SessionMenuPanel.Visibility = Visibility.Visible;
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
            // An empty saved rectangle leaves the current bounds as they are.
            if (!_restoreBounds.IsEmpty)
            {
                Left = _restoreBounds.Left;
                Top = _restoreBounds.Top;
                Width = _restoreBounds.Width;
                Height = _restoreBounds.Height;
            }

            // State is restored last, so a window that was maximized keeps the bounds set above as
            // its restore bounds.
            WindowState = _restoreState;
        }

        public void CloseWindow()
        {
            // The flag is set before Close because Close raises Closing right away, and OnClosing
            // checks it there.
            _closingByManager = true;
            Close();
        }

        /// <summary>
        /// Takes a rectangle in device pixels and converts it to WPF units: x 1920 at 150% scaling
        /// gives Left 1280.
        /// </summary>
        public void SetPosition(WindowPosition windowPosition)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            var position = windowPosition.Position;
            // Normal first, so the bounds below set the normal-state rectangle even if the window
            // was maximized; maximizing afterwards keeps them as the restore bounds.
            WindowState = WindowState.Normal;
            Left = position.X / dpi.DpiScaleX;
            Top = position.Y / dpi.DpiScaleY;
            Width = position.Width / dpi.DpiScaleX;
            Height = position.Height / dpi.DpiScaleY;
            if (windowPosition.IsMaximized)
            {
                WindowState = WindowState.Maximized;
            }
        }

        public void Redraw()
        {
            SessionImage.InvalidateVisual();
        }

        /// <summary>
        /// Converts pixels to WPF units so the image shows one workspace pixel per screen pixel:
        /// 1920 pixels at 125% scaling gives a width of 1536.
        /// </summary>
        public void UpdateViewSize(DrawingRectangle viewSize)
        {
            var dpi = VisualTreeHelper.GetDpi(this);
            SessionImage.Width = viewSize.Width / dpi.DpiScaleX;
            SessionImage.Height = viewSize.Height / dpi.DpiScaleY;
        }

        /// <summary>
        /// Rebuilds the bitmap from AgentPerceivedDimension and drops the old one; it must run
        /// after that size changes and before GetImageBuffer is used.
        /// </summary>
        public void ResetImageSource()
        {
            var size = AgentPerceivedDimension;
            // A zero or negative size leaves no bitmap, so GetImageBuffer returns IntPtr.Zero and
            // RefreshScreen does nothing.
            if (size.Width <= 0 || size.Height <= 0)
            {
                _bitmap = null;
                SessionImage.Source = null;
                return;
            }

            var dpi = VisualTreeHelper.GetDpi(this);
            // Bgr32 uses four bytes per pixel; giving the bitmap the screen's DPI makes its WPF
            // size equal to its pixel size divided by the scaling.
            _bitmap = new WriteableBitmap(size.Width, size.Height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Bgr32, null);
            SessionImage.Source = _bitmap;
        }

        /// <summary>
        /// After ResetImageSource replaces the bitmap, an earlier pointer refers to the old one, so
        /// the buffer must be fetched again.
        /// </summary>
        public IntPtr GetImageBuffer() => _bitmap?.BackBuffer ?? IntPtr.Zero;

        /// <summary>
        /// A null rectangle marks the whole bitmap as changed.
        /// </summary>
        public void RefreshScreen(DrawingRectangle? dirtyRect)
        {
            if (_bitmap == null)
            {
                return;
            }

            var full = new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight);
            var dirty = full;
            if (dirtyRect.HasValue)
            {
                // The rectangle is clipped to the bitmap: (1900, 0, 100, 50) on a 1920-wide bitmap
                // becomes (1900, 0, 20, 50), and one lying entirely outside is dropped.
                var rect = DrawingRectangle.Intersect(dirtyRect.Value, new DrawingRectangle(0, 0, full.Width, full.Height));
                if (rect.IsEmpty)
                {
                    return;
                }

                dirty = new Int32Rect(rect.X, rect.Y, rect.Width, rect.Height);
            }

            // AddDirtyRect is only allowed between Lock and Unlock; the unlock is what lets WPF
            // redraw the marked area.
            _bitmap.Lock();
            _bitmap.AddDirtyRect(dirty);
            _bitmap.Unlock();
        }

        public void BeginReconnect()
        {
            ReconnectPanel.Visibility = Visibility.Visible;
        }

        public void EndReconnect()
        {
            ReconnectPanel.Visibility = Visibility.Collapsed;
        }

        public void StartTransitionView(string text)
        {
            TransitionText.Text = text;
            TransitionPanel.Visibility = Visibility.Visible;
        }

        public void EndTransitionView()
        {
            TransitionPanel.Visibility = Visibility.Collapsed;
            TransitionText.Text = string.Empty;
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // Focus moves to the grid on activation, so keyboard input has a focused element
            // inside this window.
            SessionGrid.Focus();
            _focusEvent?.RaiseFocusChanged(true);
            _windowManager?.HandleWindowActivated();
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            _focusEvent?.RaiseFocusChanged(false);
        }

        private void OnMovedOrResized()
        {
            // Keeps the overlay centred when the window moves or resizes, and then reports the
            // layout change.
            PlaceOverlay();
            _topologyChangedHandler?.TopologyChanged(false);
        }

        /// <summary>
        /// Centres the overlay along the top edge, in full screen only: a 1920-wide window with a
        /// 400-wide overlay puts it 760 units from the window's left edge.
        /// </summary>
        private void PlaceOverlay()
        {
            if (!_isFullScreen || overlayWindow == null)
            {
                return;
            }

            overlayWindow.Left = Left + (ActualWidth - overlayWindow.ActualWidth) / 2;
            overlayWindow.Top = Top;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_closingByManager)
            {
                return;
            }

            // A close by the user is cancelled here; after the disconnect, the window manager
            // closes the session.
            e.Cancel = true;
            Log.Info("Session window closed by the user: disconnecting");
            _windowManager.DisconnectWorkspace();
            // Deferred through the dispatcher so the closing runs after this Closing handler has
            // returned rather than inside it.
            Dispatcher.BeginInvoke(new Action(() => _windowManager.CloseInSession(DisconnectReason.UserRequested, "Session window closed")));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // The overlay is closed with this window and the field is cleared, so any later ?.
            // calls on it do nothing.
            _menuCoordinator?.UnregisterWindow(this);
            overlayWindow?.Close();
            overlayWindow = null;
        }

        private void OnKeyChanged(object sender, KeyEventArgs e)
        {
            // With no handler, or while a menu is active, the key is left to WPF.
            if (_keyboardHandler == null || _windowManager.IsMenuActive())
            {
                return;
            }

            // Escape stays with WPF unless the handler asks for it to be blocked.
            if (e.Key == Key.Escape && !_keyboardHandler.ShouldBlockEscape())
            {
                return;
            }

            _keyboardHandler.KeyChanged(e);
            // Marked handled so WPF does not act on keys already sent to the workspace.
            e.Handled = true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // In full screen, moving the pointer to within two units of the top edge reveals the
            // session menu.
            if (_isFullScreen && e.GetPosition(SessionGrid).Y <= 2)
            {
                overlayWindow?.ToggleScreenMenu(true);
                PlaceOverlay();
            }

            var (x, y) = WorkspacePosition(e);
            _mouseEventHandler?.MouseMoved(x, y, AgentPerceivedDimension);
        }

        private void OnMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Only the left, middle and right buttons are forwarded; any other button becomes None
            // and is ignored.
            var button = e.ChangedButton switch
            {
                MouseButton.Left => MouseButtonChanged.Left,
                MouseButton.Middle => MouseButtonChanged.Middle,
                MouseButton.Right => MouseButtonChanged.Right,
                _ => MouseButtonChanged.None
            };
            if (button == MouseButtonChanged.None)
            {
                return;
            }

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                SessionGrid.Focus();
                // Capturing on press keeps mouse events, the release included, coming to the grid
                // even if the pointer leaves it mid-drag.
                SessionGrid.CaptureMouse();
            }
            else
            {
                SessionGrid.ReleaseMouseCapture();
            }

            var (x, y) = WorkspacePosition(e);
            _mouseEventHandler?.MouseButtonStateChanged(x, y, AgentPerceivedDimension, button, e.ButtonState == MouseButtonState.Pressed);
            e.Handled = true;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var (x, y) = WorkspacePosition(e);
            _mouseEventHandler?.MouseWheel(x, y, AgentPerceivedDimension, e.Delta);
            e.Handled = true;
        }

        private void ReleaseMouseButtons(MouseEventArgs e)
        {
            // While the mouse is captured, the release will still arrive, so nothing is released
            // early.
            if (SessionGrid.IsMouseCaptured)
            {
                return;
            }

            var (x, y) = WorkspacePosition(e);
            _mouseEventHandler?.ReleaseButtons(x, y, AgentPerceivedDimension);
        }

        /// <summary>
        /// Gives the position relative to the image, scaled to device pixels: (100, 50) at 150%
        /// scaling gives (150, 75). Points outside the image, as during capture, come out negative
        /// or past its size.
        /// </summary>
        private (int x, int y) WorkspacePosition(MouseEventArgs e)
        {
            var point = e.GetPosition(SessionImage);
            var dpi = VisualTreeHelper.GetDpi(this);
            return ((int)Math.Round(point.X * dpi.DpiScaleX), (int)Math.Round(point.Y * dpi.DpiScaleY));
        }

        /// <summary>A cursor handle WPF may use but must not destroy: the WinForms cursor keeps owning it.</summary>
        private sealed class BorrowedCursorHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// Passing false marks the handle as not owned, and ReleaseHandle destroys nothing, so
            /// the cursor outlives this wrapper.
            /// </summary>
            public BorrowedCursorHandle(IntPtr handle) : base(false)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle() => true;
        }
    }
}
