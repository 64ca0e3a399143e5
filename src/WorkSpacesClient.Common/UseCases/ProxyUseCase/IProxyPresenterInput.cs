/*
 * Proxy dialog presenter input; SetData hands it the proxy settings it works on.
 */
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Common.UseCases.ProxyUseCase
{
    public interface IProxyPresenterInput : IPresenterInputBase
    {
        void SetData(ProxySettings proxySettings);
    }
}
