/*
 * Keeps one running record of the left, middle and right buttons under a lock and reports each
 * move, click or wheel turn with a fresh copy of that record. A wheel delta is set only for the
 * wheel event itself and is reset right after, so moves and button events carry 0. A button change
 * updates its flag before the event is sent, so the event already shows the new state.
 * ReleaseButtons clears all three buttons in one event that names no button, and it sends nothing
 * when none is held. The lock keeps state changes and sends in the order they arrive.
 */
using System.Drawing;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter.MouseAdapter;

namespace WorkSpacesClient.Windows.InSession.Mouse
{
    /// <summary>
    /// Sends a session window's mouse moves, buttons and wheel to the workspace. Positions are in the window's
    /// workspace pixels; the rectangle is the part of the workspace desktop the window shows.
    /// </summary>
    public class WindowsMouseEventHandler
    {
        private readonly IMouseEventProtocolAdapter _protocolAdapter;
        /// <summary>
        /// The adapter receives only copies of this record, so later changes never alter an event
        /// already passed on.
        /// </summary>
        private readonly MouseButtonPressedState _state = new MouseButtonPressedState();
        private readonly object _lock = new object();

        public WindowsMouseEventHandler(IMouseEventProtocolAdapter protocolAdapter)
        {
            _protocolAdapter = protocolAdapter;
        }

        public void MouseMoved(int x, int y, Rectangle agentPerceivedRect)
        {
            lock (_lock)
            {
                // Clears any wheel delta so a move never carries one.
                _state.MouseWheelChangedY = 0;
                _protocolAdapter.SendMouseMoveEvent(x, y, agentPerceivedRect, Snapshot());
            }
        }

        public void MouseButtonStateChanged(int x, int y, Rectangle agentPerceivedRect, MouseButtonChanged button, bool isPressed)
        {
            lock (_lock)
            {
                // Values other than Left, Middle and Right leave the buttons unchanged, but the
                // event is still sent with the current state.
                switch (button)
                {
                    case Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged.Left:
                        _state.LeftPressed = isPressed;
                        break;
                    case Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged.Middle:
                        _state.MiddlePressed = isPressed;
                        break;
                    case Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged.Right:
                        _state.RightPressed = isPressed;
                        break;
                }

                _state.MouseWheelChangedY = 0;
                _protocolAdapter.SendMouseEvent(x, y, agentPerceivedRect, Snapshot(), button);
            }
        }

        public void MouseWheel(int x, int y, Rectangle agentPerceivedRect, int delta)
        {
            lock (_lock)
            {
                // The delta exists only for this event. For example, a wheel turn of 120 followed
                // by a move sends 120, then 0.
                _state.MouseWheelChangedY = delta;
                _protocolAdapter.SendMouseEvent(x, y, agentPerceivedRect, Snapshot(),
                    Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged.Wheel);
                _state.MouseWheelChangedY = 0;
            }
        }

        /// <summary>Lets go of every button still held, so none stays down in the workspace when the window loses the mouse.</summary>
        public void ReleaseButtons(int x, int y, Rectangle agentPerceivedRect)
        {
            lock (_lock)
            {
                // Nothing is sent when no button is held.
                if (!_state.LeftPressed && !_state.MiddlePressed && !_state.RightPressed)
                {
                    return;
                }

                _state.LeftPressed = false;
                _state.MiddlePressed = false;
                _state.RightPressed = false;
                _state.MouseWheelChangedY = 0;
                // One event with no named button carries all three buttons as released.
                _protocolAdapter.SendMouseEvent(x, y, agentPerceivedRect, Snapshot(),
                    Common.Protocol.ProtocolAdapter.MouseAdapter.MouseButtonChanged.None);
            }
        }

        /// <summary>
        /// Called only under the caller's lock, so the copy reflects one consistent state.
        /// </summary>
        private MouseButtonPressedState Snapshot() => new MouseButtonPressedState
        {
            LeftPressed = _state.LeftPressed,
            MiddlePressed = _state.MiddlePressed,
            RightPressed = _state.RightPressed,
            MouseWheelChangedY = _state.MouseWheelChangedY
        };
    }
}
