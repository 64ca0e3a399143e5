namespace WorkSpacesClient.Common.InSession.Highlander
{
    /// <summary>
    /// Raised when the workspace host reports it is ready to stream.
    /// </summary>
    public class HostConnectedEvent
    {
        public event EventHandler HostConnected;

        public void RaiseHostConnected()
        {
            HostConnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
