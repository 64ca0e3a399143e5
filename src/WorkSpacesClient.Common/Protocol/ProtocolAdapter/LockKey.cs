namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    /// <summary>The lock keys kept in step with the workspace; the upper-case names are the WSP spellings of the same keys.</summary>
    public enum LockKey
    {
        CapsLock,
        NumLock,
        ScrollLock,
        Kana,
        CAPSLOCK = CapsLock,
        NUMLOCK = NumLock,
        SCROLLLOCK = ScrollLock,
        KANALOCK = Kana
    }
}
