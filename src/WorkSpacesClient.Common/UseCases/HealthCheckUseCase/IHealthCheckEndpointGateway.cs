/*
 * Looks up the endpoints to probe for a region given by name.
 */
namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    public interface IHealthCheckEndpointGateway
    {
        HealthCheckEndpoints GetHealthCheckEndpoints(string regionName);
    }
}
