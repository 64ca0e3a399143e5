namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A DCV session described directly (Homerun launch), without the broker.</summary>
    public class DcvResourceSummary
    {
        public string SessionId { get; set; }

        public string AuthToken { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// A ushort limits the port to 0..65535; an unset instance holds 0.
        /// </summary>
        public ushort Port { get; set; }
    }
}
