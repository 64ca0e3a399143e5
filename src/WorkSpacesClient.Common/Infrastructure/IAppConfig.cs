/*
 * Read-only application settings: version and release date, update address, all-user install flag,
 * process and app names, and the data and log folders.
 */
namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IAppConfig
    {
        string ProductVersion { get; }
        string ClientReleaseDate { get; }
        string UpdateUrl { get; }
        bool IsAllUserContext { get; }
        string ProcessName { get; }
        string PlatformAppName { get; }
        string AppDataFolder { get; }
        string LogFolder { get; }
    }
}
