using WorkSpacesClient.Common.UseCases.CoBrandingUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.CustomizationService;

namespace WorkSpacesClient.Common.UseCases.CommonGateways.ApiGateway.RegistrationService
{
    /// <summary>A registration code as the registration service resolved it.</summary>
    public class RegistrationLookupDto
    {
        public string RegistrationCode { get; set; }
        public string Region { get; set; }
        public string DirectoryId { get; set; }
        public string OrgName { get; set; }

        /// <summary>The sign-in methods of the directory, in order: "WarpDrive", "SSO", "Device".</summary>
        public List<string> AuthMethods { get; set; } = new List<string>();

        public ClientBrandingDto Branding { get; set; }

        /// <summary>The directory's legacy co-branding (logo, banner, IT support), where it has one.</summary>
        public PlatformWsAssetsDto WsAssets { get; set; }
    }
}
