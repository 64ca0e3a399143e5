namespace WorkSpacesClient.Common.Entity
{
    /// <summary>How the user signs in to the workspace.</summary>
    public enum LoginType
    {
        /// <summary>
        /// Password is member zero, so an unset LoginType reads as a password login.
        /// </summary>
        Password,
        SmartCard,
        Saml
    }
}
