/*
 * Forwards key presses to the workspace as scan codes, virtual-key codes or Unicode characters,
 * each with a down and an up call.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface IKeyboardEventProtocolAdapter
    {
        void ScanCodeDown(uint scancode, bool isExtended);

        void ScanCodeUp(uint scancode, bool isExtended);

        void VirtualKeyCodeDown(int keycode);

        void VirtualKeyCodeUp(int keycode);

        void UnicodeDown(char unicodeCharacter);

        void UnicodeUp(char unicodeCharacter);

        bool SetKeyboardLanguage(string language);
    }
}
