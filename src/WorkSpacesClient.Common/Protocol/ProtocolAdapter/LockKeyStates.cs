/*
 * On or off state of each lock key kept in step with the workspace.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public class LockKeyStates
    {
        public bool CapsLock { get; set; }

        public bool NumLock { get; set; }

        public bool ScrollLock { get; set; }

        public bool Kana { get; set; }

        /// <summary>
        /// Gives e.g. CapsLock=True, NumLock=False, ScrollLock=False, Kana=False.
        /// </summary>
        public override string ToString() =>
            $"CapsLock={CapsLock}, NumLock={NumLock}, ScrollLock={ScrollLock}, Kana={Kana}";
    }
}
