// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum ePCOIP_DISCONNECT_CAUSE
    {
        PCOIP_DISCONNECT_CAUSE_UNKNOWN,
        PCOIP_DISCONNECT_CAUSE_USER_REQUESTED,
        PCOIP_DISCONNECT_CAUSE_HOST_CLOSED,
        PCOIP_DISCONNECT_CAUSE_IDLE_TIMEOUT,
        PCOIP_DISCONNECT_CAUSE_NETWORK_LOST,
        PCOIP_DISCONNECT_CAUSE_PROTOCOL_ERROR
    }
}
