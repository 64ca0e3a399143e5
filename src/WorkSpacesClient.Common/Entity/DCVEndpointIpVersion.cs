namespace WorkSpacesClient.Common.Entity
{
    /// <summary>The IP version of a DCV streaming endpoint.</summary>
    public enum DCVEndpointIpVersion
    {
        /// <summary>
        /// First member, so an unset field of this type reads as IPv4.
        /// </summary>
        IPv4,
        IPv6
    }
}
