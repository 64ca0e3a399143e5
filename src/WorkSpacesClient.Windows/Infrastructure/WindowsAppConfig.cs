/*
 * Supplies the Windows client's settings. Version, release date and update address are read from
 * the application config file's appSettings; the rest are fixed names and per-user folder paths.
 */
using System;
using System.Configuration;
using System.IO;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.Infrastructure;

public class WindowsAppConfig : IAppConfig
{
    public const string UPDATE_URL_KEY = "UpdateUrl";

    private const string VERSION_KEY      = "ProductVersion";
    private const string RELEASE_DATE_KEY = "ReleaseDate";

    private const string WorkSpaces = "workspaces";

    /// <summary>
    /// A missing key yields "Not found" here and for ClientReleaseDate, but UpdateUrl returns null.
    /// </summary>
    public string ProductVersion => ConfigurationManager.AppSettings[VERSION_KEY] ?? "Not found";

    public string ClientReleaseDate => ConfigurationManager.AppSettings[RELEASE_DATE_KEY] ?? "Not found";

    public string UpdateUrl => ConfigurationManager.AppSettings[UPDATE_URL_KEY];

    public bool IsAllUserContext => false;

    public string ProcessName => WorkSpaces;

    public string PlatformAppName => "Windows";

    /// <summary>
    /// Recomputed on each read under the user's local application data folder and ending in a
    /// separator, e.g. ...\Local\Amazon Web Services\Amazon WorkSpaces\. LogFolder then appends
    /// logs without doubling the separator.
    /// </summary>
    public string AppDataFolder => Path.Combine(
                                                Environment.GetFolderPath(Environment.SpecialFolder
                                                                                     .LocalApplicationData),
                                                @"Amazon Web Services",
                                                @"Amazon WorkSpaces") +
                                   Path.DirectorySeparatorChar;

    public string LogFolder => Path.Combine(AppDataFolder, "logs");
}
