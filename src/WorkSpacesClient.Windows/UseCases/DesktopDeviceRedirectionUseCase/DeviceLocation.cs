/*
 * Two device locations, local or remote, each tagged with a Description string naming a combo
 * item.
 */
using System.ComponentModel;

namespace WorkSpacesClient.Windows.UseCases.DesktopDeviceRedirectionUseCase
{
    public enum DeviceLocation
    {
        [Description("DEV_USE_LOCAL_COMBO_ITEM")]
        Local,
        [Description("DEV_USE_REMOTE_COMBO_ITEM")]
        Remote
    }
}
