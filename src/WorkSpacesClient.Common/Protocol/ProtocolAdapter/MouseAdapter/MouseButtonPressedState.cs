/*
 * Pressed state of the three mouse buttons plus the vertical wheel change, sent with each mouse
 * event.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter
{
    public class MouseButtonPressedState
    {
        public bool LeftPressed { get; set; }

        public bool MiddlePressed { get; set; }

        public bool RightPressed { get; set; }

        public int MouseWheelChangedY { get; set; }
    }
}
