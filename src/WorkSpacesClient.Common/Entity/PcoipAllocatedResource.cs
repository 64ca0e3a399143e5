namespace WorkSpacesClient.Common.Entity
{
    /// <summary>A PCoIP workspace the broker has allocated, before its session is provisioned.</summary>
    public class PcoipAllocatedResource
    {
    }
}
