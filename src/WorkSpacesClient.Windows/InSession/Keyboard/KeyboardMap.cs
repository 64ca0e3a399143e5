/*
 * Translates WPF keys for the two keyboard handlers: virtual-key codes through KeyInterop, scan
 * codes through MapVirtualKey, and the extended flag from a fixed key set.
 */
using System.Collections.Generic;
using System.Windows.Input;
using WorkSpacesClient.WindowsCommon.InSession;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    /// <summary>
    /// Maps WPF keys to the codes the streaming protocols send.
    /// </summary>
    public static class KeyboardMap
    {
        /// <summary>
        /// The scan-code handler's extended flag comes only from this set, not from the mapped
        /// code.
        /// </summary>
        private static readonly HashSet<Key> ExtendedKeys = new HashSet<Key>
        {
            Key.RightCtrl, Key.RightAlt, Key.Insert, Key.Delete, Key.Home, Key.End, Key.PageUp, Key.PageDown,
            Key.Left, Key.Right, Key.Up, Key.Down, Key.NumLock, Key.Divide, Key.PrintScreen, Key.LWin, Key.RWin,
            Key.Apps, Key.Cancel
        };

        public static int MapKeyToVirtualKeyCode(Key key)
        {
            return KeyInterop.VirtualKeyFromKey(key);
        }

        public static uint MapKeyToScanCode(Key key)
        {
            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            // The extended form can carry a prefix in its high byte; masking keeps the low byte,
            // and the extended flag comes from IsExtended instead. A key with no scan code gives
            // 0.
            return KeyboardNativeMethods.MapVirtualKey(virtualKey, KeyboardNativeMethods.MAPVK_VK_TO_VSC_EX) & 0xFF;
        }

        public static bool IsExtended(Key key)
        {
            return ExtendedKeys.Contains(key);
        }
    }
}
