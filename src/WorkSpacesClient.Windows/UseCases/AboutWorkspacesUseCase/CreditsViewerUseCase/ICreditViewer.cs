/*
 * Disposable page viewer that is first initialized asynchronously with proxy settings and an app
 * data folder, then loads a page by URL.
 */
using System;
using System.Threading.Tasks;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Windows.UseCases.AboutWorkspacesUseCase.CreditsViewerUseCase
{
    public interface ICreditViewer:IDisposable
    {
        Task InitializeAsync(ProxySettings proxySettings, string appDataFolder);
        void LoadPage(string creditUrl);
    }
}
