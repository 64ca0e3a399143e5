// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct sPCOIP_CLIENT_TARGET
    {
        public string connect_tag;
        public string hostname;
        public string ip_addr;
        public string port;
        public string session_id;
        public string sni;
    }
}
