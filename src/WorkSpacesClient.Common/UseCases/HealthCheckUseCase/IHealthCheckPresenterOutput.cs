using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    /// <summary>
    /// The network health dialog. The statuses are indexed Network, Internet, WorkSpaces, TCP, UDP,
    /// round-trip time, then an overall one.
    /// </summary>
    public interface IHealthCheckPresenterOutput : IUiPresenterOutputBase
    {
        string RoundTripTime { set; }
        string DcvConnectionGatewayType { set; }

        Task InitializeAsync(ProxySettings proxySettings);
        void SetStatuses(List<HealthCheckResultType> statuses);
        void SetRegion(string localizedRegion);
        void SetMessagingAssets(string messagingDescription, string cssEndpoint);
        void SetIsStreaming(bool isStreaming);
        void SetIsAuthenticated(bool isAuthenticated);
    }
}
