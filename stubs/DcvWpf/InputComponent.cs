// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): keyboard input of a session and its local shortcuts.
namespace DcvWpf
{
    public enum KeyboardLocation
    {
        Standard,
        LeftSide,
        RightSide
    }

    public sealed class KeyboardShortcutEventArgs : EventArgs
    {
        public KeyboardShortcutEventArgs(DCVShortcut shortcut, object userData)
        {
            Shortcut = shortcut;
            UserData = userData;
        }

        public DCVShortcut Shortcut { get; }

        public object UserData { get; }
    }

    /// <summary>
    /// The session's keyboard. Shortcuts registered here are caught locally (the rendering control raises
    /// KeyboardShortcutEvent when the user presses one); TriggerKeyboardShortcut sends a key sequence to the workspace.
    /// </summary>
    public sealed class InputComponent
    {
        private readonly DcvConnection _connection;
        private readonly object _sync = new object();
        private readonly List<KeyValuePair<DCVShortcut, Action>> _registered = new List<KeyValuePair<DCVShortcut, Action>>();
        private readonly List<DCVShortcut> _sent = new List<DCVShortcut>();

        internal InputComponent(DcvConnection connection)
        {
            _connection = connection;
        }

        public event EventHandler<KeyboardShortcutEventArgs> KeyboardShortcutEvent;

        public bool IsKeyboardAvailable => _connection.IsConnected;

        internal IReadOnlyList<DCVShortcut> SentShortcuts
        {
            get
            {
                lock (_sync)
                {
                    return _sent.ToArray();
                }
            }
        }

        public void RegisterKeyboardEvent(DCVShortcut shortcut, Action userData)
        {
            if (shortcut == null)
            {
                throw new ArgumentNullException(nameof(shortcut));
            }

            lock (_sync)
            {
                _registered.RemoveAll(entry => entry.Key.Equals(shortcut));
                _registered.Add(new KeyValuePair<DCVShortcut, Action>(shortcut, userData));
            }
        }

        public void TriggerKeyboardShortcut(DCVShortcut shortcut)
        {
            _connection.EnsureConnected();
            _connection.InputReceived();
            lock (_sync)
            {
                _sent.Add(shortcut);
            }
            Dcv.Log(LogLevel.Debug, "DCV:input", "Sent keyboard shortcut {0}", shortcut);
        }

        /// <summary>
        /// What the rendering control does when the user presses a key combination: a registered shortcut is raised
        /// to the application instead of being sent.
        /// </summary>
        internal bool PressLocally(DCVShortcut pressed)
        {
            _connection.InputReceived();
            KeyValuePair<DCVShortcut, Action> match;
            lock (_sync)
            {
                match = _registered.FirstOrDefault(entry => entry.Key.Equals(pressed));
            }

            if (match.Key == null)
            {
                return false;
            }

            KeyboardShortcutEvent?.Invoke(this, new KeyboardShortcutEventArgs(match.Key, match.Value));
            return true;
        }
    }
}
