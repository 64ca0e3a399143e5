using System.Drawing;

namespace WorkSpacesClient.Common.Entity
{
    /// <summary>Where a window sits on the desktop, in screen pixels; an empty position lets the window place itself.</summary>
    public class WindowPosition
    {
        public WindowPosition()
        {
        }

        public WindowPosition(Rectangle position, bool isMaximized = false)
        {
            Position = position;
            IsMaximized = isMaximized;
        }

        public Rectangle Position { get; set; }

        public bool IsMaximized { get; set; }

        public override string ToString() => $"{Position} maximized={IsMaximized}";
    }
}
