namespace WorkSpacesClient.Common.UseCases.HealthCheckUseCase
{
    /// <summary>Where the health check probes: the internet, and the region's WorkSpaces service and streaming gateway (null when no region is known).</summary>
    public class HealthCheckEndpoints
    {
        public string InternetHost { get; set; }
        public int InternetPort { get; set; }
        public string ServiceHost { get; set; }
        public int ServicePort { get; set; }
        public string StreamingHost { get; set; }
        public int StreamingTcpPort { get; set; }
        public int StreamingUdpPort { get; set; }
    }
}
