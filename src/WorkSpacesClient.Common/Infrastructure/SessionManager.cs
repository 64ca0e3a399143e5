using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.Infrastructure
{
    /// <summary>Keeps the current session for the whole client.</summary>
    public class SessionManager : ISessionManager
    {
        public Session CurrentSession { get; set; }
    }
}
