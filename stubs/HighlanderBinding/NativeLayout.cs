// Stands in for the native memory layout of the WSP SDK structs the callbacks hand over by pointer.
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeScreen
    {
        public int x;
        public int y;
        public int width;
        public int height;
        public int rotation;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeScreenLayout
    {
        public uint number_of_screens;
        public uint flags;
        public IntPtr screens;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeFrameBuffer
    {
        public IntPtr buffer;
        public int stride;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NativeVideoProperties
    {
        public int width;
        public int height;
    }
}
