/*
 * Thin wrappers over user32 window functions, called through P/Invoke with raw window handles.
 * Only CloseWindow adds logic: it checks that the handle still names a window before sending
 * WM_CLOSE.
 */
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Windows.Utils
{
    /// <summary>Acts on top-level windows by handle, including other processes' windows.</summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// The standard Win32 close request; the target window may still prompt or refuse to close.
        /// </summary>
        private const uint WM_CLOSE = 0x0010;

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool IsWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        }

        public static bool IsWindow(nint hWnd)
        {
            return NativeMethods.IsWindow(hWnd);
        }

        /// <summary>Asks the window to close and returns once it has handled the request.</summary>
        public static bool CloseWindow(nint hWnd)
        {
            if (!NativeMethods.IsWindow(hWnd))
            {
                return false;
            }

            // SendMessage blocks until the target window's thread has processed the message, so a
            // hung window stalls this call. The result is ignored, and true only means the handle
            // was valid when checked.
            NativeMethods.SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            return true;
        }

        public static bool ShowWindow(nint hWnd, int nCmdShow)
        {
            return NativeMethods.ShowWindow(hWnd, nCmdShow);
        }

        public static bool SetForegroundWindow(nint hWnd)
        {
            return NativeMethods.SetForegroundWindow(hWnd);
        }
    }
}
