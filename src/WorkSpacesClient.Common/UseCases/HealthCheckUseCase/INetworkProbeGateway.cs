namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    public interface INetworkProbeGateway
    {
        bool IsNetworkAdapterUp();

        /// <summary>The time a TCP connection took, or null when it failed.</summary>
        Task<TimeSpan?> ConnectTcpAsync(string host, int port);

        /// <summary>Whether a datagram sent to the port was answered.</summary>
        Task<bool> ProbeUdpAsync(string host, int port);
    }
}
