/*
 * The hook is installed only while the focus event reports focus. It is removed when focus is lost
 * or on disposal, with FocusChanged driving both. Captured keys go to the sync handler with their
 * down or up state and are swallowed. All other keys, and keys flagged as injected, are passed to
 * the next hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.WindowsCommon.InSession;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    /// <summary>
    /// While a session window has the focus, a low-level keyboard hook takes the keys Windows would act on itself
    /// (the Windows keys, the menu key, Alt+Tab, Alt+Esc, Ctrl+Esc) and sends them to the workspace instead.
    /// </summary>
    public class WindowsKeyboardBlocker : IDisposable
    {
        private readonly IWindowsKeyboardSyncHandler _keyboardHandler;
        private readonly FocusEvent _focusEvent;
        private readonly KeyboardNativeMethods.LowLevelKeyboardProc _hookProc;
        private IntPtr _hook = IntPtr.Zero;
        private bool _disposed;

        public WindowsKeyboardBlocker(IWindowsKeyboardSyncHandler keyboardHandler, FocusEvent focusEvent)
        {
            _keyboardHandler = keyboardHandler;
            _focusEvent = focusEvent;
            // One delegate is created and kept in a field, so the same instance is passed to every
            // SetWindowsHookEx call and stays referenced while native code may call it.
            _hookProc = HookCallback;
            _focusEvent.FocusChanged += OnFocusChanged;
            // If the window already has focus, no FocusChanged event will come to install the
            // hook, so it is installed here.
            if (_focusEvent.HasFocus)
            {
                InstallHook();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // This is set before unhooking so that InstallHook refuses any later request.
            _disposed = true;
            _focusEvent.FocusChanged -= OnFocusChanged;
            RemoveHook();
        }

        private void OnFocusChanged(object sender, bool hasFocus)
        {
            if (hasFocus)
            {
                InstallHook();
            }
            else
            {
                RemoveHook();
            }
        }

        private void InstallHook()
        {
            // Repeated focus-gained events would otherwise install a second hook and lose the
            // first handle.
            if (_disposed || _hook != IntPtr.Zero)
            {
                return;
            }

            _hook = KeyboardNativeMethods.SetWindowsHookEx(KeyboardNativeMethods.WH_KEYBOARD_LL, _hookProc,
                KeyboardNativeMethods.GetModuleHandle(null), 0);
            // On failure _hook stays zero, so keys reach Windows as usual, and the next focus gain
            // tries again.
            if (_hook == IntPtr.Zero)
            {
                Log.Warning($"Cannot install the keyboard hook, error={Marshal.GetLastWin32Error()}");
            }
        }

        private void RemoveHook()
        {
            if (_hook == IntPtr.Zero)
            {
                return;
            }

            KeyboardNativeMethods.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode must be passed straight on. Focus is checked again because a hook
            // may still run briefly after focus moves.
            if (nCode >= 0 && _focusEvent.HasFocus)
            {
                var info = Marshal.PtrToStructure<KeyboardNativeMethods.KBDLLHOOKSTRUCT>(lParam);
                var flags = (KBDLLHOOKSTRUCTFlags)info.flags;
                var key = (Keys)info.vkCode;
                var isDown = (flags & KBDLLHOOKSTRUCTFlags.LLKHF_UP) == 0;
                var altDown = (flags & KBDLLHOOKSTRUCTFlags.LLKHF_ALTDOWN) != 0;
                var injected = (flags & KBDLLHOOKSTRUCTFlags.LLKHF_INJECTED) != 0;

                if (!injected && IsSystemKey(key, altDown))
                {
                    _keyboardHandler.SendVirtualKey(key, isDown);
                    // A nonzero result stops Windows acting on the key, so both the down and up
                    // events of, say, LWin reach only the workspace.
                    return (IntPtr)1;
                }
            }

            return KeyboardNativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private static bool IsSystemKey(Keys key, bool altDown)
        {
            switch (key)
            {
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                    return true;
                case Keys.Tab:
                    return altDown;
                case Keys.Escape:
                    // Alt comes from the event's own flag, while Ctrl is read from the current
                    // modifier state. So holding Ctrl and pressing Esc returns true.
                    return altDown || (Control.ModifierKeys & Keys.Control) != 0;
                default:
                    return false;
            }
        }
    }
}
