// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct sPCOIP_CLIENT_CURSOR_VISIBILITY
    {
        public int visible;
    }
}
