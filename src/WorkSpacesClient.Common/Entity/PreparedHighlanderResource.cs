/*
 * Holds a WSP session the broker allocated. SetResource keeps it both as the resource Initialize
 * connects with first and as the resource GetAutoReconnectState hands back for a reconnect.
 */
using System.Security;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A WSP (Highlander) session the broker has allocated, ready to stream.</summary>
    public class PreparedHighlanderResource
    {
        public LoginType HomerunLoginType { get; set; }

        /// <summary>
        /// Held as a SecureString, unlike the plain-string password of the direct-launch summary.
        /// </summary>
        public SecureString AuthBlob { get; set; }

        public string CgsId { get; set; }

        public string CgsAddress { get; set; }

        public string CghAddress { get; set; }

        public string Domain { get; set; }

        public string StunAddress { get; set; }

        public string StunCreds { get; set; }

        public string StunUser { get; set; }

        public string HighlanderSessionId { get; set; }
    }
}
