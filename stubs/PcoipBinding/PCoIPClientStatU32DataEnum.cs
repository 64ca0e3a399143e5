// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPClientStatU32DataEnum
    {
        PCOIP_ClientStatU32_SSIG_Completed,
        PCOIP_ClientStatU32_Streaming_Successful,
        PCOIP_ClientStatU32_RTT_Ms
    }
}
