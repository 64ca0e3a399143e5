/*
 * Converts the keyboard lock state the PCoIP core reports into the client's LockKeyStates, either
 * by copying the native struct from a pointer or by reading each lock field as on when it is
 * nonzero, so 1 and 2 both mean on.
 */
using System;
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace InSession.Pcoip
{
    public static class PcoipKeyboardStateMapper
    {
        public static sPCOIP_CLIENT_KEYBOARD_STATE MapFrom(IntPtr keyboardState)
        {
            // PtrToStructure copies the fields into a managed struct, so the result no longer
            // depends on the native memory.
            return Marshal.PtrToStructure<sPCOIP_CLIENT_KEYBOARD_STATE>(keyboardState);
        }

        public static LockKeyStates MapFrom(sPCOIP_CLIENT_KEYBOARD_STATE keyboardState)
        {
            return new LockKeyStates
            {
                CapsLock = keyboardState.caps_lock != 0,
                NumLock = keyboardState.num_lock != 0,
                ScrollLock = keyboardState.scroll_lock != 0,
                Kana = keyboardState.kana_lock != 0
            };
        }
    }
}
