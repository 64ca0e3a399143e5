// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPClientConnectState
    {
        PCOIP_CLIENT_CONNECTED,
        PCOIP_CLIENT_DISCONNECTED,
        PCOIP_CLIENT_CONNECTION_TIMEOUT,
        PCOIP_CLIENT_FAILED
    }
}
