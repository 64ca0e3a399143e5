using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Raised when the streaming session has been disconnected.</summary>
    public class DisconnectEvent
    {
        public event EventHandler<DisconnectReason> SessionDisconnected;

        public void RaiseSessionDisconnected(DisconnectReason reason)
        {
            SessionDisconnected?.Invoke(this, reason);
        }
    }
}
