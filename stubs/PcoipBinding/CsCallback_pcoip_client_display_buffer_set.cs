// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_pcoip_client_display_buffer_set(int display_id, int x, int y, int w, int h, IntPtr user_arg);
}
