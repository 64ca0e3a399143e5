using WorkSpacesClient.Common.InSession.Plugins.Display;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A PCoIP session the broker has provisioned, ready to stream.</summary>
    public class PreparedResource
    {
        public WorkspaceHostOS OsType { get; set; }

        public string ConnectionTag { get; set; }

        public string Ip { get; set; }

        /// <summary>
        /// An int, unlike DcvResourceSummary's ushort, so the type alone does not keep it within
        /// 0..65535.
        /// </summary>
        public int Port { get; set; }

        public string SessionId { get; set; }

        public string Sni { get; set; }
    }
}
