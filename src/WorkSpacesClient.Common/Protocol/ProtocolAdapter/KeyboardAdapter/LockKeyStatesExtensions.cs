namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter.KeyboardAdapter
{
    public static class LockKeyStatesExtensions
    {
        /// <summary>Whether two lock-key states agree; Kana only counts where the workspace has it (Windows).</summary>
        public static bool SameAs(this LockKeyStates states, LockKeyStates other, bool includeKana)
        {
            if (states == null || other == null)
            {
                return states == other;
            }

            return states.CapsLock == other.CapsLock
                && states.NumLock == other.NumLock
                && states.ScrollLock == other.ScrollLock
                && (!includeKana || states.Kana == other.Kana);
        }
    }
}
