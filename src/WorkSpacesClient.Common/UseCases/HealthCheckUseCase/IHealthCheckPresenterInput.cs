/*
 * Health check presenter input contract, implemented by HealthCheckPresenter, adding no members.
 */
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    public interface IHealthCheckPresenterInput : IPresenterInputBase
    {
    }
}
