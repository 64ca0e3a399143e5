namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A PCoIP workspace the broker has allocated, before its session is provisioned.</summary>
    public class PcoipAllocatedResource
    {
        public string ResourceId { get; set; }

        /// <summary>
        /// ResourceId names the allocated workspace; SessionId and AuthToken belong to its pending
        /// session.
        /// </summary>
        public string SessionId { get; set; }

        public string AuthToken { get; set; }
    }
}
