// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_pcoip_client_usb_device(IntPtr data, IntPtr user_arg);
}
