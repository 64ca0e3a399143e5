// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): a key combination.
namespace DcvWpf
{
    public sealed class DCVShortcut : IEquatable<DCVShortcut>
    {
        private readonly List<Key> _keys = new List<Key>();

        public static DCVShortcut CtrlAltDel
        {
            get
            {
                var shortcut = new DCVShortcut();
                shortcut.Add("Control", KeyboardLocation.LeftSide, autoRepeat: false);
                shortcut.Add("Alt", KeyboardLocation.LeftSide, autoRepeat: false);
                shortcut.Add("Delete", KeyboardLocation.Standard, autoRepeat: false);
                return shortcut;
            }
        }

        public void Add(string key, KeyboardLocation location, bool autoRepeat)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("A key name is needed.", nameof(key));
            }

            _keys.Add(new Key(key, location, autoRepeat));
        }

        public bool Equals(DCVShortcut other) =>
            other != null && _keys.Select(k => (k.Name, k.Location)).SequenceEqual(other._keys.Select(k => (k.Name, k.Location)));

        public override bool Equals(object obj) => Equals(obj as DCVShortcut);

        public override int GetHashCode() =>
            _keys.Aggregate(17, (hash, key) => HashCode.Combine(hash, key.Name, key.Location));

        public override string ToString() => string.Join("+", _keys.Select(k => $"{k.Location}:{k.Name}"));

        private sealed record Key(string Name, KeyboardLocation Location, bool AutoRepeat);
    }
}
