namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService
{
    /// <summary>The branding the customization service last returned for the current registration.</summary>
    public class ClientCustomizationCache
    {
        public ClientBrandingDto CachedBranding { get; set; }
    }
}
