/*
 * Holds the shared launch logic for platform browser support, while subclasses list the installed
 * browsers and start one. Launch picks the first listed browser whose type equals the asked type
 * and hands it to LaunchBrowser. When the caller passes no list, the installed browsers are
 * queried afresh.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.UseCases.AddInsUseCase.Data;

namespace WorkSpacesClient.Common.UseCases.AddInsUseCase.Browser
{
    /// <summary>Launches the installed browser of the asked type; the platform finds the browsers and starts them.</summary>
    public abstract class BrowserBase : IBrowser
    {
        public abstract string GetProcessName(BrowserType? browserType);

        public abstract BrowserType? GetDefaultBrowser();

        public abstract bool TryGetEmbeddedBrowserVersion(out string version);

        protected abstract List<BrowserInfo> GetInstalledBrowsers();

        protected abstract Task<RunningBrowserInfo> LaunchBrowser(BrowserInfo browserInfo, string addInId, Uri uri, bool newWindow);

        public List<BrowserInfo> GetAvailableBrowsers()
        {
            return GetInstalledBrowsers();
        }

        public Task<RunningBrowserInfo> Launch(BrowserType? browserType, List<BrowserInfo> availableBrowsers, string addInId, Uri uri, bool newWindow)
        {
            // A null type matches only a browser whose type is null, which means one with an empty
            // name.
            var browser = (availableBrowsers ?? GetAvailableBrowsers()).FirstOrDefault(b => b.Type == browserType);
            if (browser == null)
            {
                Log.Warning("No installed browser of type {0} for add-in {1}", browserType, addInId);
                // This error code makes the add-in manager show its no-browser message.
                throw new WorkspacesClientException(ErrorCode.RCU_ADDIN_NO_BROWSER);
            }

            return LaunchBrowser(browser, addInId, uri, newWindow);
        }
    }
}
