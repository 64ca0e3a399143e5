/*
 * Sends mouse clicks, wheel steps and moves to the protocol, each with the position and the
 * rectangle the agent perceives.
 */
using System.Drawing;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;

namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface IMouseEventProtocolAdapter
    {
        /// <summary>
        /// buttonChanged names the button or wheel this event is about; the pressed state still
        /// holds all three buttons.
        /// </summary>
        void SendMouseEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState, MouseButtonChanged buttonChanged);

        void SendMouseMoveEvent(int x, int y, Rectangle agentPerceivedRect, MouseButtonPressedState mouseButtonPressedState);
    }
}
