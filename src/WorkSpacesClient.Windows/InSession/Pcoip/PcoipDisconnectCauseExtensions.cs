/*
 * Translates a PCoIP disconnect cause into the client's DisconnectReason with a single switch, as
 * an extension method on the native enum.
 */
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Entity;

namespace InSession.Pcoip
{
    public static class PcoipDisconnectCauseExtensions
    {
        public static DisconnectReason ToDisconnectReson(this ePCOIP_DISCONNECT_CAUSE cause)
        {
            switch (cause)
            {
                case ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_USER_REQUESTED:
                    return DisconnectReason.UserRequested;
                case ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_HOST_CLOSED:
                    return DisconnectReason.ClosedByAgent;
                case ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_IDLE_TIMEOUT:
                    return DisconnectReason.IdleClientClosed;
                case ePCOIP_DISCONNECT_CAUSE.PCOIP_DISCONNECT_CAUSE_NETWORK_LOST:
                    return DisconnectReason.ServerUnreachable;
                // Every cause not listed above is reported as a protocol error.
                default:
                    return DisconnectReason.ProtocolError;
            }
        }
    }
}
