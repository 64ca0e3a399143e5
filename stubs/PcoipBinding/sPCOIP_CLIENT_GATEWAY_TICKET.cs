// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct sPCOIP_CLIENT_GATEWAY_TICKET
    {
        public int valid;
        public string create_time;
        public string expiry_time;
        public string data;
    }
}
