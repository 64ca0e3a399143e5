/*
 * Describes one screen by its area, primary flag, DPI scale and rotation, and formats itself for
 * logs.
 */
using System.Drawing;

namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>One screen of the session as the protocol sees it.</summary>
    public class Topology
    {
        /// <summary>
        /// DPI factors start at 1.0; ScreenArea stays empty and Rotation Landscape until set.
        /// </summary>
        public Topology()
        {
            DpiX = 1.0;
            DpiY = 1.0;
        }

        /// <summary>
        /// Copies all five values; Rectangle is a struct, so the copy owns its own area.
        /// </summary>
        public Topology(Topology other)
        {
            ScreenArea = other.ScreenArea;
            IsPrimary = other.IsPrimary;
            DpiX = other.DpiX;
            DpiY = other.DpiY;
            Rotation = other.Rotation;
        }

        public Rectangle ScreenArea { get; set; }

        public bool IsPrimary { get; set; }

        public double DpiX { get; set; }

        public double DpiY { get; set; }

        public ScreenRotation Rotation { get; set; }

        /// <summary>
        /// A 1920x1080 primary screen at the origin with default DPI gives [0,0 1920x1080
        /// primary=True dpi=1x1 Landscape]; numbers follow the current culture.
        /// </summary>
        public override string ToString() =>
            $"[{ScreenArea.X},{ScreenArea.Y} {ScreenArea.Width}x{ScreenArea.Height} primary={IsPrimary} dpi={DpiX}x{DpiY} {Rotation}]";
    }
}
