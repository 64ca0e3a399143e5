/*
 * Possible outcomes of a health check probe, from Success and InProgress through blocked TCP or
 * UDP to Failure.
 */
namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    public enum HealthCheckResultType
    {
        Success,
        InProgress,
        Warning,
        FailureInAGA,
        Unavailable,
        TcpBlocked,
        UdpBlocked,
        Failure
    }
}
