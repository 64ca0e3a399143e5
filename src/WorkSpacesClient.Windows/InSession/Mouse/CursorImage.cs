/*
 * Holds one cursor image's AND and XOR mask bytes and its size, and pairs them with the directory
 * entry and bitmap header that CursorManager writes ahead of the data. CursorImage passes the
 * arrays from a CursorImageDetails through the base constructor, so both objects refer to the same
 * byte arrays.
 */
using WorkSpacesClient.WindowsCommon;

namespace WorkSpacesClient.Windows.InSession.Mouse
{
    public class CursorImageDetails
    {
        /// <summary>
        /// Stores the arrays as given, without copying, checking or sizing them; CursorManager
        /// builds them already in bottom-up row order.
        /// </summary>
        public CursorImageDetails(byte[] andData, byte[] xorData, int width, int height)
        {
            AndData = andData;
            XorData = xorData;
            Width = width;
            Height = height;
        }

        // Hold the 'And' mask for cursor over transparent areas
        public byte[] AndData { get; set; }

        // Hold the 'Xor' mask image for invert the cursor
        public byte[] XorData { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class CursorImage : CursorImageDetails
    {
        public CursorImage(CursorManager.ICONDIRENTRY iconEntry, BitmapInfoHeader bitmapInfoHeader, CursorImageDetails details)
            : base(details.AndData, details.XorData, details.Width, details.Height)
        {
            IconEntry = iconEntry;
            BitmapInfoHeader = bitmapInfoHeader;
        }

        /// <summary>
        /// A field, not a property, holding a struct that CreateCursor reads member by member.
        /// </summary>
        public CursorManager.ICONDIRENTRY IconEntry;

        public BitmapInfoHeader BitmapInfoHeader { get; set; }
    }
}
