/*
 * Holds one settable current session; SessionManager implements it as a plain auto-property.
 */
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.Infrastructure
{
    public interface ISessionManager
    {
        Session CurrentSession { get; set; }
    }
}
