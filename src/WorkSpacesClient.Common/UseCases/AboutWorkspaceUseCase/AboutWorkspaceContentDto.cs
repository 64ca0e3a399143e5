/*
 * Carries the About page's texts and links from presenter to view; both terms fields are null in
 * air-gapped regions.
 */
namespace WorkSpacesClient.Common.UseCases.AboutWorkspaceUseCase
{
    public class AboutWorkspaceContentDto
    {
        public string VersionNumber { get; set; }
        public string Owner { get; set; }
        public string DownLoadLink { get; set; }
        public string DownLoadLinkTitle { get; set; }
        public string TermsAndConditionLink { get; set; }
        public string TermsAndConditionTitle { get; set; }
    }
}
