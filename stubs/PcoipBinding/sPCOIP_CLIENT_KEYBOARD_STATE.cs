// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct sPCOIP_CLIENT_KEYBOARD_STATE
    {
        public int locks_is_valid;
        public int caps_lock;
        public int num_lock;
        public int scroll_lock;
        public int kana_lock;
    }
}
