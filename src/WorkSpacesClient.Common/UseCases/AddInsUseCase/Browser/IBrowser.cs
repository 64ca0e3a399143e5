using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser
{
    /// <summary>The browsers of this machine: which are installed, which is the default, and launching one.</summary>
    public interface IBrowser
    {
        List<BrowserInfo> GetAvailableBrowsers();
        BrowserType? GetDefaultBrowser();
        bool TryGetEmbeddedBrowserVersion(out string version);
        Task<RunningBrowserInfo> Launch(BrowserType? browserType, List<BrowserInfo> availableBrowsers, string addInId, Uri uri, bool newWindow);
        string GetProcessName(BrowserType? browserType);
    }
}
