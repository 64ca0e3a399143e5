/*
 * Code-behind for the modal dialog window. Escape closes it, and an optional Loaded handler
 * removes the system menu style so the title-bar close button disappears. The window can also
 * close itself when it loses focus, and a caller-supplied callback can veto closing. After
 * closing, it deregisters its presenter type from the dialog service so that dialog can be opened
 * again.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.Infrastructure.Dialog
{
    public partial class DialogWindow : IDialogWindow
    {
        private readonly IDialogService _dialogService;
        private readonly Type _presenterType;
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;
        private Func<bool> _windowShouldClose;

        public DialogWindow(IDialogService dialogService,
            Type presenterType,
            bool shouldHideClose)
        {
            _dialogService = dialogService;
            _presenterType = presenterType;
            InitializeComponent();
            PreviewKeyDown += HandleEsc;
            if (shouldHideClose) {
                // Hooked on Loaded because the window has a native handle by then, and the style
                // change needs it.
                Loaded += HideXButton;
            }
            
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void HideXButton(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clears WS_SYSMENU in the window style, which removes the system menu and the close
            // button together.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        }

        public void CloseWindow()
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs after every close, including by Escape or deactivation, so the service stops
            // treating this presenter's dialog as open.
            _dialogService.DeregisterDialog(_presenterType);
        }

        public void SetTitle(string title)
        {
            Title = title;
        }

        public bool CloseWhenDeactivated { get; set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing is cancelled only when a callback is set and returns false. With no
            // callback, the window closes.
            e.Cancel = _windowShouldClose?.Invoke() == false;
        }

        public void SetWindowShouldCloseCallBack(Func<bool> func)
        {
            _windowShouldClose = func;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            // Deactivation closes the window only when this flag was set; the close still passes
            // through OnClosing's callback.
            if (CloseWhenDeactivated)
            {
                Close();
            }
        }
    }
}
