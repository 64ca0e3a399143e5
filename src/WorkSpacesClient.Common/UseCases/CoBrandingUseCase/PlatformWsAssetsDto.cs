namespace WorkSpacesClient.Common.UseCases.CoBrandingUseCase
{
    /// <summary>The legacy co-branding assets of a registration (logo, banner, IT support).</summary>
    public class PlatformWsAssetsDto
    {
        public bool IsCoBranded { get; set; }
        public string WorkSpaceBrandedUrlFullPath { get; set; }
        public string BannerDescription { get; set; }
        public string ItSupportUrl { get; set; }
        public string ItSupportEmailAddress { get; set; }
        public string ItSupportPhoneNumber { get; set; }
        public string SupportLinkUrl { get; set; }
    }
}
