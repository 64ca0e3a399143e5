/*
 * Carries one local device between the redirection gateway, the presenter and the view: its name,
 * id and type, the user's redirect choice, and flags describing the device.
 */
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>A local device and whether it is redirected to the workspace.</summary>
    public class DeviceRedirectionDTO
    {
        public string DeviceFriendlyName { get; set; }
        public string DeviceUniqueID { get; set; }
        public RedirectedDeviceType DeviceType { get; set; }
        /// <summary>
        /// This is the user's choice; the presenter seeds it from IsRedirected only when
        /// SupportsIsRedirected is true.
        /// </summary>
        public bool DeviceRedirectToRemote { get; set; }
        public bool SupportsIsRedirected { get; set; }
        public bool IsRedirected { get; set; }
        public bool Useable { get; set; }
        public bool Disabled { get; set; }
        public bool IsHID { get; set; }
    }
}
