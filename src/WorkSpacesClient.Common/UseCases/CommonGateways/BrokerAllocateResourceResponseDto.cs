namespace WorkSpacesClient.Common.UseCases.CommonGateways
{
    /// <summary>The broker's answer to an allocate-resource request.</summary>
    public class BrokerAllocateResourceResponseDto
    {
    }
}
