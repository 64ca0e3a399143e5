/*
 * Carries the connection details for a WSP session that is launched without the broker.
 * HighlanderProtocolAdapterBase.SetResource stores it, and Initialize uses it through
 * InitializeConnection only when no broker resource was also set.
 */
namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A WSP (Highlander) session described directly (Homerun launch), without the broker.</summary>
    public class HighlanderResourceSummary
    {
        public string CgsId { get; set; }

        public string CgsAddress { get; set; }

        public string CghAddress { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string StunAddress { get; set; }

        public string StunCredentials { get; set; }

        public string StunUsername { get; set; }

        public string ConfigFile { get; set; }

        public string HighlanderSessionId { get; set; }
    }
}
