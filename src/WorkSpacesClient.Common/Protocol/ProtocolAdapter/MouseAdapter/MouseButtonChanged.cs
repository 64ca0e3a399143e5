/*
 * Which button, or the wheel, an event is about; None when no button changed.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter
{
    public enum MouseButtonChanged
    {
        None,
        Left,
        Middle,
        Right,
        Wheel
    }
}
