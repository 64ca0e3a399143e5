/*
 * Turns a cursor shape from the remote session into a System.Windows.Forms.Cursor by laying out a
 * single-image .cur file in memory and loading it. Both public builders flip the source rows into
 * bottom-up order with DeviceIndependentBitmap, then pass a CursorImageDetails to CreateCursor.
 * CreateCursor writes the directory header, its one entry, the bitmap header, an optional palette,
 * the XOR image and the AND mask, in that order. Any exception while building is logged and the
 * standard arrow cursor is returned instead.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession.Plugins.Clipboard;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;
using WorkSpacesClient.WindowsCommon;

namespace WorkSpacesClient.Windows.InSession.Mouse
{
    /// <summary>Builds Windows cursors from the cursor shapes the workspace sends, by writing them as an in-memory .cur file.</summary>
    public static class CursorManager
    {
        /// <summary>
        /// In a .cur directory, type 2 marks the entries as cursors, whose entry words carry the
        /// hotspot.
        /// </summary>
        private const ushort CursorResourceType = 2;
        /// <summary>
        /// Byte sizes of the directory header (three ushorts) and of one entry; with a single entry
        /// the image data starts at 6 + 16 = 22.
        /// </summary>
        private const int IconDirSize = 6;
        private const int IconDirEntrySize = 16;

        /// <summary>
        /// Pack = 1 keeps the struct at 16 bytes with no padding, matching IconDirEntrySize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ICONDIRENTRY
        {
            public byte bWidth;
            public byte bHeight;
            public byte bColorCount;
            public byte bReserved;
            public ushort wHotspotX;
            public ushort wHotspotY;
            public uint dwBytesInRes;
            public uint dwImageOffset;
        }

        /// <summary>A cursor from 32-bit BGRA pixels, rows top-down; the alpha channel gives the transparency.</summary>
        public static System.Windows.Forms.Cursor CreateImageCursor(ShapeData shapeData)
        {
            var width = (int)shapeData.Width;
            var height = (int)shapeData.Height;
            // Source rows are width * 4 bytes with no padding and are kept at that stride, so only
            // the row order changes; a 32x32 shape gives 128-byte rows and 4096 bytes.
            var xorData = DeviceIndependentBitmap.ToBottomUpRows(shapeData.Data, width * 4, height, width * 4);
            // Left all zero, so every pixel shows the XOR image and its alpha channel alone
            // decides transparency.
            var andData = new byte[DeviceIndependentBitmap.Stride(width, 1) * height];

            return CreateCursor(new CursorImageDetails(andData, xorData, width, height), 32, null, shapeData);
        }

        /// <summary>A monochrome cursor from its AND and XOR masks (1 bit per pixel, rows top-down).</summary>
        public static System.Windows.Forms.Cursor CreateMaskedCursor(MaskedShapeData shapeData)
        {
            var width = (int)shapeData.Width;
            var height = (int)shapeData.Height;
            // With ApplyEdgeBuffer each source row is padded to 16 bits, otherwise rows are packed
            // bytes with at least one. Width 20 gives (20 + 15) / 16 * 2 = 4 bytes with the buffer
            // and (20 + 7) / 8 = 3 bytes without.
            var sourceStride = shapeData.ApplyEdgeBuffer ? (width + 15) / 16 * 2 : Math.Max(1, (width + 7) / 8);
            var targetStride = DeviceIndependentBitmap.Stride(width, 1);
            // Both masks use the same source and target strides, so they stay the same size and
            // line up pixel for pixel.
            var andData = DeviceIndependentBitmap.ToBottomUpRows(shapeData.AndData, sourceStride, height, targetStride);
            var xorData = DeviceIndependentBitmap.ToBottomUpRows(shapeData.XorData, sourceStride, height, targetStride);

            // A 1-bit image carries a two-colour palette: black, then white.
            var palette = new byte[] { 0, 0, 0, 0, 255, 255, 255, 0 };
            return CreateCursor(new CursorImageDetails(andData, xorData, width, height), 1, palette, shapeData);
        }

        private static System.Windows.Forms.Cursor CreateCursor(CursorImageDetails details, ushort bitCount, byte[] palette, ShapeData shapeData)
        {
            try
            {
                var paletteLength = palette?.Length ?? 0;
                var imageSize = details.XorData.Length + details.AndData.Length;
                // Height is doubled because a cursor's bitmap header describes the XOR image and
                // the AND mask stacked together.
                var header = new BitmapInfoHeader(details.Width, details.Height * 2, bitCount, (uint)imageSize);
                var entry = new ICONDIRENTRY
                {
                    bWidth = (byte)(details.Width >= 256 ? 0 : details.Width),
                    bHeight = (byte)(details.Height >= 256 ? 0 : details.Height),
                    bColorCount = 0,
                    bReserved = 0,
                    wHotspotX = (ushort)shapeData.HotSpotX,
                    wHotspotY = (ushort)shapeData.HotSpotY,
                    dwBytesInRes = (uint)(BitmapInfoHeader.Size + paletteLength + imageSize),
                    dwImageOffset = IconDirSize + IconDirEntrySize
                };
                var image = new CursorImage(entry, header, details);

                var stream = new MemoryStream();
                // leaveOpen is true so disposing the writer does not close the stream that the
                // Cursor constructor reads afterwards.
                using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
                {
                    // Directory header: reserved 0, the cursor type, then an image count of 1,
                    // which matches the single entry below.
                    writer.Write((ushort)0);
                    writer.Write(CursorResourceType);
                    writer.Write((ushort)1);

                    writer.Write(image.IconEntry.bWidth);
                    writer.Write(image.IconEntry.bHeight);
                    writer.Write(image.IconEntry.bColorCount);
                    writer.Write(image.IconEntry.bReserved);
                    writer.Write(image.IconEntry.wHotspotX);
                    writer.Write(image.IconEntry.wHotspotY);
                    writer.Write(image.IconEntry.dwBytesInRes);
                    writer.Write(image.IconEntry.dwImageOffset);

                    image.BitmapInfoHeader.Write(writer);
                    if (palette != null)
                    {
                        writer.Write(palette);
                    }

                    // The XOR image must come before the AND mask to match the doubled height in
                    // the header.
                    writer.Write(image.XorData);
                    writer.Write(image.AndData);
                }

                // Rewinds the stream, since writing left its position at the end.
                stream.Position = 0;
                return new System.Windows.Forms.Cursor(stream);
            }
            catch (Exception e)
            {
                // Any failure in building or loading falls back to the arrow cursor, so callers
                // always get a cursor back.
                Log.Warning($"Cannot create cursor from shape {shapeData.Width}x{shapeData.Height}: {e.Message}");
                return System.Windows.Forms.Cursors.Arrow;
            }
        }
    }
}
