// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_pcoip_client_connection_state(PCoIPClientConnectState state, ePCOIP_DISCONNECT_CAUSE cause, PCoIPAuth authState, IntPtr user_arg);
}
