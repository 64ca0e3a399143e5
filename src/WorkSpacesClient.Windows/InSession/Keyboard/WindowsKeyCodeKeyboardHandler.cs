/*
 * Sends keys as virtual-key codes. KeyChanged first recovers the key WPF hid behind System, IME or
 * dead-char placeholders, maps it, and drops keys that map to 0. SendVirtualKey forwards a Keys
 * value unchanged, since those values already are virtual-key codes. Scan codes are passed
 * straight through to the adapter. RealKey is shared with the other keyboard handlers.
 */
using System.Windows.Forms;
using System.Windows.Input;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    /// <summary>Sends keys to the workspace as virtual-key codes (WSP).</summary>
    public class WindowsKeyCodeKeyboardHandler : IWindowsKeyboardEventHandler
    {
        private readonly IKeyboardEventProtocolAdapter _protocolAdapter;

        public WindowsKeyCodeKeyboardHandler(IKeyboardEventProtocolAdapter protocolAdapter)
        {
            _protocolAdapter = protocolAdapter;
        }

        public void KeyChanged(System.Windows.Input.KeyEventArgs e)
        {
            var virtualKey = KeyboardMap.MapKeyToVirtualKeyCode(RealKey(e));
            // Keys with no virtual-key equivalent map to 0 and are dropped instead of being sent.
            if (virtualKey == 0)
            {
                return;
            }

            Send(virtualKey, e.IsDown);
        }

        public void SendVirtualKey(Keys key, bool isDown)
        {
            Send((int)key, isDown);
        }

        public void SendScanCode(uint scanCode, bool isDown, bool isExtended)
        {
            if (isDown)
            {
                _protocolAdapter.ScanCodeDown(scanCode, isExtended);
            }
            else
            {
                _protocolAdapter.ScanCodeUp(scanCode, isExtended);
            }
        }

        /// <summary>
        /// WPF reports Alt combinations as Key.System and puts the pressed key in SystemKey; for
        /// example, Alt+F4 yields F4 here. IME and dead-character keys are unwrapped the same way.
        /// </summary>
        internal static Key RealKey(System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.System:
                    return e.SystemKey;
                case Key.ImeProcessed:
                    return e.ImeProcessedKey;
                case Key.DeadCharProcessed:
                    return e.DeadCharProcessedKey;
                default:
                    return e.Key;
            }
        }

        private void Send(int virtualKey, bool isDown)
        {
            if (isDown)
            {
                _protocolAdapter.VirtualKeyCodeDown(virtualKey);
            }
            else
            {
                _protocolAdapter.VirtualKeyCodeUp(virtualKey);
            }
        }
    }
}
