// Stand-in for the WorkSpaces cloud's published endpoints that the client's network health check probes.
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;

namespace WorkSpacesServices
{
    public partial class WorkSpacesServicesStandIn : IHealthCheckEndpointGateway
    {
        public HealthCheckEndpoints GetHealthCheckEndpoints(string regionName)
        {
            lock (_lock)
            {
                var region = State.RegionEndpoints.FirstOrDefault(r => string.Equals(r.Region, regionName, StringComparison.OrdinalIgnoreCase));
                return new HealthCheckEndpoints
                {
                    InternetHost = State.InternetCheckHost,
                    InternetPort = State.InternetCheckPort,
                    ServiceHost = region?.ServiceHost,
                    ServicePort = region?.ServicePort ?? 0,
                    StreamingHost = region?.StreamingHost,
                    StreamingTcpPort = region?.StreamingTcpPort ?? 0,
                    StreamingUdpPort = region?.StreamingUdpPort ?? 0
                };
            }
        }
    }
}
