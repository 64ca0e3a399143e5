namespace WorkSpacesClient.Common.Entity
{
    /// <summary>The gateway a DCV streaming connection goes through.</summary>
    public enum DCVEndpointGatewayType
    {
        /// <summary>
        /// First member, so it is the value an unset field of this type holds.
        /// </summary>
        DAAppGateway,
        GlobalGateway
    }
}
