// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PcoipClientInitData
    {
        public uint feature_flags;
        public string vendorToken;
        public uint vendorTokenSize;
    }
}
