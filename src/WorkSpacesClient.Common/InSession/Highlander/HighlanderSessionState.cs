using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>
    /// Where the WSP session stands, and so whether input may be handed to the SDK.
    /// </summary>
    public class HighlanderSessionState
    {
        public ProtocolState Current { get; private set; } = ProtocolState.Init;

        public void Begin()
        {
            Current = ProtocolState.Connecting;
        }

        public void Set(ProtocolState state)
        {
            Current = state;
        }

        public bool CanInteractWithSdk()
        {
            return Current == ProtocolState.Running || Current == ProtocolState.Streaming;
        }
    }
}
