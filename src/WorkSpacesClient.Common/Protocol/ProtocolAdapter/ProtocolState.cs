/*
 * States a protocol reports through ProtocolStateChanged, declared from Init to Closed.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public enum ProtocolState
    {
        Init,
        Initializing,
        Connecting,
        Running,
        Streaming,
        WaitingForNewLayout,
        Reconnecting,
        Disconnecting,
        Closed
    }
}
