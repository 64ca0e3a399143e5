/*
 * Keyboard input sink that accepts WPF key events and sends keys as Windows Forms virtual keys or
 * as raw scan codes with an extended-key flag.
 */
using System.Windows.Forms;
using System.Windows.Input;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    public interface IWindowsKeyboardEventHandler
    {
        void KeyChanged(System.Windows.Input.KeyEventArgs e);

        void SendVirtualKey(Keys key, bool isDown);

        void SendScanCode(uint scanCode, bool isDown, bool isExtended);
    }
}
