/*
 * Low-level keyboard hook bit flags: extended key, injected event, Alt held, and key released.
 */
using System;

namespace WorkSpacesClient.Windows.InSession.Keyboard
{
    [Flags]
    public enum KBDLLHOOKSTRUCTFlags : uint
    {
        LLKHF_EXTENDED = 0x0001,
        LLKHF_INJECTED = 0x0010,
        LLKHF_ALTDOWN = 0x0020,
        LLKHF_UP = 0x0080
    }
}
