/*
 * Supplies Windows-specific device facts to the shared client. Version and release date come from
 * app settings, and update URLs are chosen per region. Network address and hardware identifiers
 * come from the network interfaces and the DeviceId builder. It also gives folder locations, the
 * OS version and the current user's proxy settings from the registry. Vendor and model are
 * forwarded to the injected device-information interactor. The device UUID and OS version string
 * are computed once and cached in fields. Several lookups return a placeholder such as "Unknown"
 * or an empty proxy instead of throwing.
 */
using DeviceId;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.UseCases.CommonInteractors;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public class WindowsDevice : IDevice
    {
        /// <summary>
        /// Source for vendor and model; set once in the constructor and only forwarded to.
        /// </summary>
        private readonly IDeviceInformationInteractor _deviceInformationInteractor;

        public const string UPDATE_URL_KEY = "UpdateUrl";
        private const string VERSION_KEY = "ProductVersion";
        private const string RELEASE_DATE_KEY = "ReleaseDate";
        private const string ASSETS_DIR = "Assets";

        /// <summary>
        /// Cache for GetDeviceUUID; null means not yet computed, and once set, even to the fallback
        /// value, it is returned unchanged for this object's lifetime.
        /// </summary>
        private string deviceId;
        private string _hostOSVersion;
        
        /// <summary>
        /// Per-user Internet Settings key read by Proxy, written with its hive name because
        /// Registry.GetValue needs a full key path.
        /// </summary>
        private const string REGISTRY_PROXY_KEY = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const string PROXY_ENABLE = "ProxyEnable";
        private const string PROXY_SERVER = "ProxyServer";
        private const string PROXY_OVERRIDE = "ProxyOverride";
        private const string AUTO_CONFIG_URL = "AutoConfigURL";
        /// <summary>
        /// Entry in the override list meaning local addresses bypass the proxy.
        /// </summary>
        private const string LOCAL = "<local>";
        /// <summary>
        /// Prefix of the HTTPS entry when ProxyServer lists separate proxies per protocol.
        /// </summary>
        private const string HTTPS = "https=";

        public WindowsDevice(IDeviceInformationInteractor deviceInformationInteractor)
        {
            _deviceInformationInteractor = deviceInformationInteractor;
        }

        #region IDevice implementations

        public string ProductVersion
        {
            get
            {
                // A missing setting yields the literal "Not found" rather than null.
                return ConfigurationManager.AppSettings[VERSION_KEY] ?? "Not found";
            }
        }
        public string ClientReleaseDate
        {
            get
            {
                return ConfigurationManager.AppSettings[RELEASE_DATE_KEY] ?? "Not found";
            }
        }

        /// <summary>
        /// The three tables are checked in turn and the first one containing the region name wins.
        /// One hard-coded name has its own URL, and any other region falls back to the UpdateUrl
        /// app setting, which is null when absent.
        /// </summary>
        public string GetUpdateUrl(Region region)
        {
            if (Regions.DCA_UPDATE_URLS.ContainsKey(region.Name))
            {
                return Regions.DCA_UPDATE_URLS[region.Name];
            }

            if (Regions.APA_UPDATE_URLS.ContainsKey(region.Name))
            {
                return Regions.APA_UPDATE_URLS[region.Name];
            }

            if (Regions.LCK_UPDATE_URLS.ContainsKey(region.Name))
            {
                return Regions.LCK_UPDATE_URLS[region.Name];
            }

            if (region.Name == "wszhy")
            {
                return "https://workspaces-client-updates.s3.cn-northwest-1.amazonaws.com.cn/";
            }
            return ConfigurationManager.AppSettings[UPDATE_URL_KEY];
        }

        public string GetCustomUpdateUrl(Region region) {
            // Appends "custom" with no separator, so a base ending in "/" gives ".../custom".
            return GetUpdateUrl(region) + "custom";
        }

        public string Platform
        {
            get
            {
                return "Windows";
            }
        }

        public string PlatformForCoBranding
        {
            get
            {
                return Platform;
            }
        }

        public string PlatformAppName
        {
            get
            {
                return Platform;
            }
        }

        /// <summary>
        /// Returns the first IPv4 unicast address on an interface that is up, scanning interfaces
        /// in the order the OS reports them. Interfaces without properties or IPv4 addresses map to
        /// null and are skipped. An enumeration failure or no match gives "Unknown".
        /// </summary>
        public string GetIp()
        {
            string output = null;
            try {
                output = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => {
                    IPInterfaceProperties ipProps = nic.GetIPProperties();
                    if(ipProps == null) {
                        return null;
                    }
                    UnicastIPAddressInformationCollection unicastIpAddrCol = ipProps.UnicastAddresses;
                    if(unicastIpAddrCol == null) {
                        return null;
                    }
                    return unicastIpAddrCol.FirstOrDefault(s => s.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.Address.ToString();
                })
                .FirstOrDefault(ip => ip != null);
            } catch(NetworkInformationException exception) {
                WorkSpacesClient.Common.Infrastructure.Diagnostics.Log.Debug($"GetAllNetworkInterfaces fails: {exception}");
            }

            if(!string.IsNullOrWhiteSpace(output)) {
                return output;
            }

            return "Unknown";
        }

        /// <summary>
        /// Uses the hardware address of the first interface that is up. PhysicalAddress.ToString
        /// gives hex digits with no separators, e.g. "001A2B3C4D5E". An interface with no hardware
        /// address yields an empty string, which turns into "Unknown" just as an enumeration
        /// failure does.
        /// </summary>
        public string GetSerialNumber()
        {
            string output = null;
            try {
                output = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => {
                    return nic.GetPhysicalAddress().ToString();
                })
                .FirstOrDefault();
            } catch(NetworkInformationException exception) {
                WorkSpacesClient.Common.Infrastructure.Diagnostics.Log.Debug($"GetAllNetworkInterfaces fails: {exception}");
            }

            if(!string.IsNullOrWhiteSpace(output)) {
                return output;
            }

            return "Unknown";
        }

        public string GetDeviceUUID() {
            if (deviceId != null)
            {
                return deviceId;
            }
            try
            {
                // Combines machine name, processor ID, motherboard serial and system-drive serial
                // into one identifier. It stays the same across calls while that name and hardware
                // are unchanged.
                deviceId = new DeviceIdBuilder()
                    .AddMachineName()
                    .AddProcessorId()
                    .AddMotherboardSerialNumber()
                    .AddSystemDriveSerialNumber()
                    .ToString();
            }
            catch (Exception exception)
            {
                WorkSpacesClient.Common.Infrastructure.Diagnostics.Log.Debug($"Falling back to get uuid from serial number due to: {exception}");
                // The fallback result is cached too, so later calls do not retry the hardware
                // query.
                deviceId = GetSerialNumber();
            }

            return deviceId;
        }

        public void LaunchUrl(string url)
        {
            ExecuteUrl(url);
        }

        public string BaseDirectory
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        public string AssetsDirectory
        {
            get
            {
                return Path.Combine(BaseDirectory, ASSETS_DIR);
            }
        }

        public string AppDataFolder
        {
            get
            {
                // The trailing separator lets callers append a file name by plain concatenation.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),  "Amazon Web Services", "Amazon WorkSpaces") + Path.DirectorySeparatorChar;
            }
        }

        public static void ExecuteUrl(string url) {
            // UseShellExecute hands the string to the Windows shell, so a URL opens in its default
            // handler instead of being run as an executable path.
            Process.Start(new ProcessStartInfo {
                FileName = url,
                UseShellExecute = true
            });
        }

        public string HostOS
        {
            get
            {
                return "Windows";
            }
        }

        public string HostOSVersion
        {
                get {
                    if (_hostOSVersion == null) {
                        // Built once, e.g. "[64 bit OS] 10.0.19045.0"; the bitness prefix reflects
                        // the OS, not this process.
                        _hostOSVersion = string.Concat(Environment.Is64BitOperatingSystem ? "[64 bit OS] " : "[32 bit OS] ", Environment.OSVersion.Version.ToString());
                    }
                    return _hostOSVersion;
                }
        }

        public Proxy Proxy
        {
            get {
                try {
                    // A missing ProxyEnable value reads as 0, meaning disabled. If the key itself
                    // is missing, GetValue returns null, the int cast throws, and the catch
                    // returns Proxy.Empty.
                    Proxy proxy = new Proxy {
                        Enabled = ((int)Registry.GetValue(REGISTRY_PROXY_KEY, PROXY_ENABLE, 0) == 1)
                    };

                    string proxyServer = (string) Registry.GetValue(REGISTRY_PROXY_KEY, PROXY_SERVER, null);
                    var splitProxyServer = proxyServer?.Split(';');

                    string address;
                    // ProxyServer holds either one proxy for all protocols, e.g. "host:8080",
                    // which is used as is, or per-protocol entries. For "http=h:80;https=s:443"
                    // only the https entry is kept, giving "s:443". With several entries but none
                    // for https, the address is null.
                    if (splitProxyServer != null && splitProxyServer.Length > 1)
                    {
                        address = splitProxyServer.FirstOrDefault(c => c.StartsWith(HTTPS, StringComparison.InvariantCultureIgnoreCase));
                        address = address?.Substring(HTTPS.Length);
                    }
                    else
                    {
                        address = proxyServer;
                    }

                    proxy.Address = address;

                    string exceptions = (string) Registry.GetValue(REGISTRY_PROXY_KEY, PROXY_OVERRIDE, null);
                    bool bypassOnLocal = false;
                    var splitProxyOverride = exceptions?.Split(';');
                    // When the override list ends with <local>, that entry is cut from the end of
                    // the string and expressed as BypassOnLocal instead. A <local> anywhere else
                    // stays in BypassList.
                    if (splitProxyOverride != null && splitProxyOverride.Last() == LOCAL)
                    {
                        bypassOnLocal = true;
                        exceptions = exceptions.Substring(0, exceptions.Length - LOCAL.Length);
                    }
                    proxy.BypassOnLocal = bypassOnLocal;
                    proxy.BypassList = exceptions;

                    proxy.AutoConfigURL = (string) Registry.GetValue(REGISTRY_PROXY_KEY, AUTO_CONFIG_URL, null);

                    return proxy;
                } catch (Exception ex) {
                    // Any registry read or cast failure is logged and reported as an empty proxy
                    // rather than thrown.
                    WorkSpacesClient.Common.Infrastructure.Diagnostics.Log.Error($"Cannot retrieve system proxy - {ex}");
                }        
                return Proxy.Empty; 
            }
        }

        public string GetVendorName()
        {
            return _deviceInformationInteractor.GetVendorName();
        }

        public string GetModelNumber()
        {
            return _deviceInformationInteractor.GetModelNumber();
        }

        #endregion
    }
}
