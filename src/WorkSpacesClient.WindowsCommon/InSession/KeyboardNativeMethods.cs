/*
 * Declares the Win32 low-level keyboard hook calls and constants, the lock-key codes, and a helper
 * that reads a key's toggle state.
 */
using System.Runtime.InteropServices;

namespace WorkSpacesClient.WindowsCommon.InSession
{
    /// <summary>The user32 keyboard calls the in-session keyboard handlers and the keyboard hook use.</summary>
    public static class KeyboardNativeMethods
    {
        public const int WH_KEYBOARD_LL = 13;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const int WM_SYSKEYUP = 0x0105;
        /// <summary>
        /// With this map type, MapVirtualKey puts 0xE0 or 0xE1 in the high byte of an extended
        /// key's scan code.
        /// </summary>
        public const uint MAPVK_VK_TO_VSC_EX = 4;
        public const int VK_CAPITAL = 0x14;
        public const int VK_NUMLOCK = 0x90;
        public const int VK_SCROLL = 0x91;
        public const int VK_KANA = 0x15;

        public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Field order and sizes follow the Win32 KBDLLHOOKSTRUCT; its last field is pointer-sized,
        /// hence IntPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// The delegate passed in must stay referenced until UnhookWindowsHookEx; otherwise the
        /// garbage collector may free it while Windows still calls it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll")]
        public static extern short GetKeyState(int nVirtKey);

        /// <summary>
        /// Bit 0 of GetKeyState is the toggle state and the high bit is the pressed state. Caps
        /// Lock on and released gives 0x0001, so true; off and held sets only the high bit, so
        /// false. The result reflects this thread's message queue, not the live keyboard.
        /// </summary>
        public static bool IsToggled(int virtualKey) => (GetKeyState(virtualKey) & 0x0001) != 0;
    }
}
