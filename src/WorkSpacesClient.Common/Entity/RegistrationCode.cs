namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A registration code as the client resolved it: the region its directory lives in.</summary>
    public class RegistrationCode
    {
        public string Code { get; set; }

        /// <summary>
        /// Region and Code are independent properties; setting one does not update the other.
        /// </summary>
        public Region Region { get; set; }
    }
}
