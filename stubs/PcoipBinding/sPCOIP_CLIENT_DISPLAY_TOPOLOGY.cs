// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct sPCOIP_CLIENT_DISPLAY_TOPOLOGY
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public PCoIPClientDisplayRotation rotation;
    }
}
