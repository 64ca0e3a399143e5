using WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Data
{
    /// <summary>An add-in of the workspace: the page it opens, where it may run, and the browser it runs in once launched.</summary>
    public class AddInInfo
    {
        public string AddInId { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public bool UseEmbeddedBrowser { get; set; }
        public AddInType AddInType { get; set; }
        public List<BrowserType> SupportedBrowsers { get; set; } = new List<BrowserType>();
        public RunningBrowserInfo RunningBrowser { get; set; }
    }
}
