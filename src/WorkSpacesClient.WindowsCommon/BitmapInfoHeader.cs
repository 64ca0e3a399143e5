/*
 * Models the Win32 BITMAPINFOHEADER, with one-byte packing so the field layout matches the native
 * struct. The constructor fixes one plane and uncompressed BI_RGB data, and zeroes the resolution
 * and palette counts. Write emits the fields in declaration order through a BinaryWriter, which
 * stores each value little-endian.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.WindowsCommon
{
    /// <summary>The Win32 BITMAPINFOHEADER that heads a device-independent bitmap (and each image of a .cur file).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BitmapInfoHeader
    {
        /// <summary>
        /// Equals the bytes of the fields: six 4-byte values, two 2-byte values, then three more
        /// 4-byte values, giving 24 + 4 + 12 = 40.
        /// </summary>
        public const int Size = 40;
        public const uint BI_RGB = 0;

        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;

        public BitmapInfoHeader(int width, int height, ushort bitCount, uint sizeImage)
        {
            biSize = Size;
            biWidth = width;
            biHeight = height;
            biPlanes = 1;
            biBitCount = bitCount;
            biCompression = BI_RGB;
            biSizeImage = sizeImage;
            biXPelsPerMeter = 0;
            biYPelsPerMeter = 0;
            biClrUsed = 0;
            biClrImportant = 0;
        }

        /// <summary>
        /// Writes field by field rather than marshalling the struct, and still yields the same 40
        /// bytes as the packed layout.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(biSize);
            writer.Write(biWidth);
            writer.Write(biHeight);
            writer.Write(biPlanes);
            writer.Write(biBitCount);
            writer.Write(biCompression);
            writer.Write(biSizeImage);
            writer.Write(biXPelsPerMeter);
            writer.Write(biYPelsPerMeter);
            writer.Write(biClrUsed);
            writer.Write(biClrImportant);
        }
    }
}
