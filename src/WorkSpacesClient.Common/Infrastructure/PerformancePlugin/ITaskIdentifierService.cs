/*
 * Two small contracts: one stores a task identifier string, the other starts a session task by its
 * Guid.
 */
namespace WorkSpacesClient.Common.Infrastructure.PerformancePlugin
{
    public interface ITaskIdentifierService
    {
        void SetId(string id);
    }

    public interface IPexAgentProxyService
    {
        void StartSessionTask(Guid taskId);
    }
}
