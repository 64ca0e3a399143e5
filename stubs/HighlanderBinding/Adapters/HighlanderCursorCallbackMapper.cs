// Stands in for the WSP SDK binding's cursor mapper: the mouse-cursor callback's arguments to ShapeData.
using System.Runtime.InteropServices;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Binding.Windows.Highlander.Adapters
{
    public static class HighlanderCursorCallbackMapper
    {
        /// <summary>Cursor format the host sends for a monochrome cursor (AND mask rows followed by XOR mask rows); any other is 32-bit BGRA.</summary>
        public const byte MonochromeFormat = 1;

        public static ShapeData MapPointerToShapeDataHighlander(byte format, IntPtr data, uint hotSpotX, uint hotSpotY, uint width, uint height, uint dataSize)
        {
            var bytes = new byte[data == IntPtr.Zero ? 0 : dataSize];
            if (bytes.Length > 0)
            {
                Marshal.Copy(data, bytes, 0, bytes.Length);
            }

            var monochrome = format == MonochromeFormat;
            return new ShapeData
            {
                ShapeDataType = monochrome ? ShapeDataType.KPointerCallbackInvokedShapeTypeMonochrome : ShapeDataType.KPointerCallbackInvokedShapeTypeColor,
                CursorFormat = monochrome ? CursorFormat.MONO : CursorFormat.COLOR,
                Width = width,
                Height = height,
                HotSpotX = hotSpotX,
                HotSpotY = hotSpotY,
                AndDepth = monochrome ? 1u : 0u,
                XorDepth = monochrome ? 1u : 32u,
                Data = bytes
            };
        }
    }
}
