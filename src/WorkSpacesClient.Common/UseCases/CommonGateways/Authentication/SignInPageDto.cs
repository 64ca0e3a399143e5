namespace WorkSpacesClient.Common.UseCases.CommonGateways.Authentication
{
    /// <summary>Where a registration's users sign in: the WarpDrive page, or the identity provider's page for SSO.</summary>
    public class SignInPageDto
    {
        public string Url { get; set; }

        /// <summary>For a connection alias, the region whose data is synchronized one way; else null.</summary>
        public string ConnectionAliasRegion { get; set; }
    }
}
