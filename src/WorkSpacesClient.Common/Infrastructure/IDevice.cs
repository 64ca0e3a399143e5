/*
 * Exposes host-device facts and actions behind one interface: version and release date,
 * region-specific standard and custom update addresses, platform names, network and hardware
 * identifiers, folders, host OS, proxy settings and opening a URL; the using brings in Region and
 * Proxy.
 */
using WorkSpacesClient.Common.Entity;

namespace WorkSpacesClient.Common.Infrastructure
{
    public interface IDevice
    {
        string ProductVersion { get; }
        string ClientReleaseDate { get; }
        string GetUpdateUrl(Region region);
        string GetCustomUpdateUrl(Region region);
        string Platform { get; }
        string PlatformForCoBranding { get; }
        string PlatformAppName { get; }
        string GetIp();
        string GetSerialNumber();
        string GetDeviceUUID();
        void LaunchUrl(string url);
        string BaseDirectory { get; }
        string AssetsDirectory { get; }
        string AppDataFolder { get; }
        string HostOS { get; }
        string HostOSVersion { get; }
        Proxy Proxy { get; }
        string GetVendorName();
        string GetModelNumber();
    }
}
