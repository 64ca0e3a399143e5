/*
 * Models the customization service's branding per device type. Only the Windows entry exists,
 * holding a logo, login message, support link and support email.
 */
namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService
{
    /// <summary>The branding the customization service returns for a registration.</summary>
    public class ClientBrandingDto
    {
        public DeviceTypeBrandingDto DeviceTypeWindows { get; set; }
    }

    public class DeviceTypeBrandingDto
    {
        public string LogoUrl { get; set; }
        /// <summary>
        /// The keys are whatever the service sends; the client does not check them here.
        /// </summary>
        public Dictionary<string, string> LoginMessage { get; set; }
        public string SupportLink { get; set; }
        public string SupportEmail { get; set; }
    }
}
