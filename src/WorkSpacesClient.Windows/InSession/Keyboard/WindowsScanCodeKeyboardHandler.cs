/*
 * Sends keys as scan codes with an extended flag. WPF key events and Keys values both go through
 * one mapping path: a Keys value is first turned back into a WPF key. Keys that map to scan code 0
 * are dropped. Direct scan codes reach the adapter unchanged.
 */
using System.Windows.Forms;
using System.Windows.Input;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    /// <summary>Sends keys to the workspace as keyboard scan codes (PCoIP).</summary>
    public class WindowsScanCodeKeyboardHandler : IWindowsKeyboardEventHandler
    {
        private readonly IKeyboardEventProtocolAdapter _protocolAdapter;

        public WindowsScanCodeKeyboardHandler(IKeyboardEventProtocolAdapter protocolAdapter)
        {
            _protocolAdapter = protocolAdapter;
        }

        public void KeyChanged(System.Windows.Input.KeyEventArgs e)
        {
            SendKey(WindowsKeyCodeKeyboardHandler.RealKey(e), e.IsDown);
        }

        public void SendVirtualKey(Keys key, bool isDown)
        {
            // Converting back to a WPF key lets virtual keys use the same scan-code mapping and
            // extended-key set as typed keys.
            SendKey(KeyInterop.KeyFromVirtualKey((int)key), isDown);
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

        private void SendKey(Key key, bool isDown)
        {
            var scanCode = KeyboardMap.MapKeyToScanCode(key);
            // Keys without a scan code are dropped rather than sent as 0.
            if (scanCode == 0)
            {
                return;
            }

            SendScanCode(scanCode, isDown, KeyboardMap.IsExtended(key));
        }
    }
}
