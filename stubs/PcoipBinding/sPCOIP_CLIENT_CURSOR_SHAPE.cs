// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential)]
    public struct sPCOIP_CLIENT_CURSOR_SHAPE
    {
        public PCoIPClientCursorShapeType type;
        public uint width;
        public uint height;
        public uint hot_x;
        public uint hot_y;
        public uint and_depth;
        public uint data_size;
        public IntPtr data;
    }
}
