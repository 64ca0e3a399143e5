/*
 * Describes one local monitor as fixed bounds, index, primary flag and rotation, set once at
 * construction.
 */
using System.Drawing;
using WorkSpacesClient.Common.Protocol;

namespace WorkSpacesClient.Common.WindowManager
{
    /// <summary>A monitor of this computer that a session window may cover.</summary>
    public class LocalScreen
    {
        public LocalScreen(Rectangle bounds, int index, bool isPrimary, ScreenRotation rotation)
        {
            Bounds = bounds;
            Index = index;
            IsPrimary = isPrimary;
            Rotation = rotation;
        }

        public Rectangle Bounds { get; }

        public int Index { get; }

        public bool IsPrimary { get; }

        public ScreenRotation Rotation { get; }

        /// <summary>
        /// The window manager's log joins these strings to name the screens a full-screen mode
        /// covers.
        /// </summary>
        public override string ToString() => $"screen {Index} {Bounds} primary={IsPrimary} {Rotation}";
    }
}
