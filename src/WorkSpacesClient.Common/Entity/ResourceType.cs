/*
 * Whether a resource is one workspace or a pool.
 */
namespace WorkSpacesClient.Common.Entity
{
    public enum ResourceType
    {
        WORKSPACE,
        WORKSPACE_POOL
    }
}
