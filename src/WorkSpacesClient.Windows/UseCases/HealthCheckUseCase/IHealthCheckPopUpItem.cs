/*
 * Disposable health check popup item, set up asynchronously with proxy settings and an app data
 * folder, that can hide its grid panels.
 */
using System;
using System.Threading.Tasks;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Windows.UseCases.HealthCheckUseCase
{
    public interface IHealthCheckPopUpItem:IDisposable
    {
        Task InitializeAsync(ProxySettings proxySettings, string appDataFolder);
        void hideGridPanels();
    }
}
