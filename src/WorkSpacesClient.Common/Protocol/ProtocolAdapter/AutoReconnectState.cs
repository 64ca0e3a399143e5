using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public class AutoReconnectState
    {
        public bool ReconnectEnabled { get; set; }

        /// <summary>The WSP resource the window manager rebuilds the session from when it reconnects.</summary>
        public PreparedHighlanderResource Resource { get; set; }
    }
}
