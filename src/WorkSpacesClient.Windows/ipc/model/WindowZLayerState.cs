/*
 * Window layer state: minimized is 0, followed by background and then foreground.
 */
namespace WorkSpacesClient.Windows.ipc.model;

public enum WindowZLayerState
{
    Minimized = 0,
    Background,
    Foreground
}
