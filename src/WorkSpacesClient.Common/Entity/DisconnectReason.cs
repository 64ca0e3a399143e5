namespace WorkSpacesClient.Common.Entity
{
    /// <summary>Why a streaming session ended; the numbers are reported in disconnect metrics.</summary>
    public enum DisconnectReason
    {
        ClientDisconnect,
        UserRequested,
        ClosedByAgent,
        IdleClientClosed,
        ProtocolError,
        ServerUnreachable,
        SessionNotFound,
        InvalidSessionToken,
        TopologyMismatch,
        WindowLayoutParseError
    }
}
