/*
 * Code-behind of a window that shows an add-in page in an embedded WebView2 browser. The browser
 * is set up on the first SetUrl and disposed by CloseWindow. GetPosition and SetPosition convert
 * between WPF units and device pixels with the window's composition transform, so a position read
 * from one call can be given back to the other.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;
using WorkSpacesClient.Windows.UI.WebControl;
using WorkSpacesClient.Windows.UseCases.AddInsUseCase.Browser;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace WorkSpacesClient.Windows.UI
{
    /// <summary>A window that shows an add-in's page in the embedded browser.</summary>
    public partial class EmbedBrowserWindow : Window, IEmbedBrowserWindow
    {
        private readonly string _appDataFolder;
        private WindowIdentity _winId;
        /// <summary>
        /// Set by the Closed event so CloseWindow does not call Close a second time.
        /// </summary>
        private bool _isClosed;

        public EmbedBrowserWindow(string appDataFolder, string title, string closeWindowMessage)
        {
            InitializeComponent();
            _appDataFolder = appDataFolder;
            Title = title;
            CloseWindowMessage = closeWindowMessage;
            Closed += (sender, e) => _isClosed = true;
        }

        public string CloseWindowMessage { get; }

        /// <summary>The window's handle, kept once read so that a closed window can still be matched.</summary>
        public WindowIdentity WinId => _winId ??= new WindowIdentity(new WindowInteropHelper(this).EnsureHandle());

        public async Task SetUrl(ProxySettings proxySettings, string url)
        {
            // Initialization runs only on first use; later calls reuse the browser with the
            // settings from that first call.
            if (!Browser.IsWebViewCoreInitialized)
            {
                var settings = new ExtendedWebView2Settings("AddInBrowser", proxySettings, true, false, false,
                    _appDataFolder, false);
                await Browser.InitializeAsync(settings).ConfigureAwait(true);
            }

            // A URL that is not absolute is ignored without an error, after the browser has been
            // initialized.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                Browser.SetBrowserUrl(uri);
            }
        }

        public WindowPosition GetPosition()
        {
            // Converts WPF units to device pixels: at 150% scaling, Left 100 and Width 800 become
            // 150 and 1200.
            var toDevice = DeviceTransform();
            // When the window is maximized or minimized, RestoreBounds supplies the normal-state
            // rectangle, and that is what gets returned.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            var topLeft = toDevice.Transform(bounds.TopLeft);
            var bottomRight = toDevice.Transform(bounds.BottomRight);
            // The casts truncate toward zero instead of rounding.
            return new WindowPosition(
                new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y)),
                WindowState == WindowState.Maximized);
        }

        public void SetPosition(WindowPosition windowPosition)
        {
            // A null position or an all-zero rectangle leaves the window where it is.
            if (windowPosition == null || windowPosition.Position.IsEmpty)
            {
                return;
            }

            var fromDevice = DeviceTransform();
            // Inverted to map device pixels back to WPF units; before the window has a
            // presentation source the transform is the identity, so pixel values are used
            // unchanged.
            fromDevice.Invert();
            var position = windowPosition.Position;
            var topLeft = fromDevice.Transform(new Point(position.Left, position.Top));
            var bottomRight = fromDevice.Transform(new Point(position.Right, position.Bottom));
            // Manual startup location, so the values set here are used as given when the window is
            // first shown.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = topLeft.X;
            Top = topLeft.Y;
            Width = bottomRight.X - topLeft.X;
            Height = bottomRight.Y - topLeft.Y;
            // The state is set last, so a maximized window keeps the bounds above as its restore
            // bounds.
            WindowState = windowPosition.IsMaximized ? WindowState.Maximized : WindowState.Normal;
        }

        public void CloseWindow()
        {
            if (!_isClosed)
            {
                Close();
            }
            // The browser is disposed even when the window was already closed.
            Dispose();
        }

        public void Dispose()
        {
            Browser?.Dispose();
        }

        private Matrix DeviceTransform()
        {
            // Falls back to the identity when the window has no presentation source yet.
            return PresentationSource.FromVisual(this)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
        }
    }
}
