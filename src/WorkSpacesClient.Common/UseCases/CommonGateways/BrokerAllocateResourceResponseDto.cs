using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.UseCases.CommonGateways
{
    /// <summary>The broker's answer to an allocate-resource request: the connection of the workspace's protocol.</summary>
    public class BrokerAllocateResourceResponseDto
    {
        public string ResourceId { get; set; }

        public PcoipAllocatedResource PcoipResource { get; set; }

        public PreparedDcvResource DcvResource { get; set; }

        public PreparedHighlanderResource HighlanderResource { get; set; }
    }
}
