/*
 * Holds a cursor image with its size, hotspot, mask depths and raw bytes, and writes it to the log
 * at verbose level. The copy constructor lets MaskedShapeData start from an existing shape before
 * adding its masks. LogCursor logs a one-line summary and then the bytes as hex, one log line per
 * row.
 */
using System.Text;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    /// <summary>A cursor image sent by the workspace: 32-bit BGRA pixels for colour, AND+XOR masks for monochrome.</summary>
    public class ShapeData
    {
        public ShapeData()
        {
        }

        public ShapeData(ShapeData other)
        {
            ShapeDataType = other.ShapeDataType;
            CursorFormat = other.CursorFormat;
            Width = other.Width;
            Height = other.Height;
            HotSpotX = other.HotSpotX;
            HotSpotY = other.HotSpotY;
            AndDepth = other.AndDepth;
            XorDepth = other.XorDepth;
            // Copies the array reference, so both objects share the same byte buffer.
            Data = other.Data;
        }

        public ShapeDataType ShapeDataType { get; set; }

        public CursorFormat CursorFormat { get; set; }

        public uint Width { get; set; }

        public uint Height { get; set; }

        public uint HotSpotX { get; set; }

        public uint HotSpotY { get; set; }

        public uint AndDepth { get; set; }

        public uint XorDepth { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// A shape with zero width or height, or with no bytes, is not usable.
        /// </summary>
        public bool IsValid() => Width > 0 && Height > 0 && Data != null && Data.Length > 0;

        public void LogCursorSummary()
        {
            Log.Verbose($"Cursor {ShapeDataType}/{CursorFormat} {Width}x{Height} hotspot=({HotSpotX},{HotSpotY}) and={AndDepth} xor={XorDepth} bytes={Data?.Length ?? 0}");
        }

        public void LogCursor()
        {
            LogCursorSummary();
            // With no data or zero width only the summary is logged.
            if (Data == null || Width == 0)
            {
                return;
            }

            // Row length is byte count over height, at least 1: 1024 bytes at height 32 give
            // 32-byte rows, and height 0 counts as 1, so the whole buffer becomes one line.
            var bytesPerLine = Math.Max(1, Data.Length / (int)Math.Max(1, Height));
            var text = new StringBuilder();
            for (var offset = 0; offset < Data.Length; offset += bytesPerLine)
            {
                // The last chunk is shorter when the length is not a multiple of the row length;
                // Math.Min keeps the slice inside the array.
                text.AppendLine(Convert.ToHexString(Data, offset, Math.Min(bytesPerLine, Data.Length - offset)));
            }

            Log.Verbose(text.ToString());
        }
    }
}
