/*
 * Implements IDevice for tests with fixed identity and platform values and an app data folder that
 * is new for each instance under the temporary path. Update URLs point at that folder as file
 * URLs, and LaunchUrl records addresses in LaunchedUrls instead of opening them; Dispose deletes
 * the folder and its contents when it exists.
 */
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Tests
{
    /// <summary>A device whose app data folder is a fresh temporary folder.</summary>
    public sealed class TestDevice : IDevice, IDisposable
    {
        /// <summary>
        /// The trailing separator makes the folder read as a directory when its path is joined or
        /// used as a file URL; a 32-digit GUID keeps parallel instances apart.
        /// </summary>
        public string AppDataFolder { get; } =
            Path.Combine(Path.GetTempPath(), "workspaces-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public string ProductVersion => "5.0.0.0";
        public string ClientReleaseDate => "2026-12-10";
        public string GetUpdateUrl(Region region) => "file://" + AppDataFolder;
        public string GetCustomUpdateUrl(Region region) => GetUpdateUrl(region) + "custom";
        public string Platform => "Windows";
        public string PlatformForCoBranding => Platform;
        public string PlatformAppName => Platform;
        public string GetIp() => "127.0.0.1";
        public string GetSerialNumber() => "TESTSERIAL";
        public string GetDeviceUUID() => "TEST-DEVICE-UUID";
        public List<string> LaunchedUrls { get; } = new List<string>();
        public void LaunchUrl(string url) => LaunchedUrls.Add(url);
        public string BaseDirectory => AppDataFolder;
        public string AssetsDirectory => Path.Combine(AppDataFolder, "Assets");
        public string HostOS => "Windows";
        public string HostOSVersion => "[64 bit OS] 10.0";
        public Proxy Proxy => Proxy.Empty;
        public string GetVendorName() => "Test vendor";
        public string GetModelNumber() => "Test model";

        /// <summary>
        /// The class never creates the folder itself; callers do, as the Homerun test does, so
        /// Dispose only deletes what exists.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(AppDataFolder))
            {
                Directory.Delete(AppDataFolder, true);
            }
        }
    }
}
