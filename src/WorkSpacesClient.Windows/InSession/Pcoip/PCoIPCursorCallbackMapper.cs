/*
 * Turns the native cursor callbacks of the PCoIP client core into managed values. Each method
 * reads one native struct at the given pointer and returns either a cursor shape, a visibility
 * flag or a position. The shape method also copies the cursor's pixel bytes into a managed array,
 * so the returned ShapeData does not point into native memory.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.PCoIP;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace InSession.Pcoip
{
    public static class PCoIPCursorCallbackMapper
    {
        public static ShapeData MapPointerToShapeData(IntPtr data)
        {
            var shape = Marshal.PtrToStructure<sPCOIP_CLIENT_CURSOR_SHAPE>(data);
            // The array always has data_size bytes; with a null data pointer nothing is copied and
            // it stays all zeros.
            var bytes = new byte[shape.data_size];
            if (shape.data != IntPtr.Zero && shape.data_size > 0)
            {
                Marshal.Copy(shape.data, bytes, 0, bytes.Length);
            }

            // Only the colour shape type counts as colour; every other type falls back to
            // monochrome for both ShapeDataType and CursorFormat.
            var isColor = shape.type == PCoIPClientCursorShapeType.PCOIP_CLIENT_CURSOR_SHAPE_COLOR;
            return new ShapeData
            {
                ShapeDataType = isColor ? ShapeDataType.KPointerCallbackInvokedShapeTypeColor : ShapeDataType.KPointerCallbackInvokedShapeTypeMonochrome,
                CursorFormat = isColor ? CursorFormat.COLOR : CursorFormat.MONO,
                Width = shape.width,
                Height = shape.height,
                HotSpotX = shape.hot_x,
                HotSpotY = shape.hot_y,
                AndDepth = shape.and_depth,
                Data = bytes
            };
        }

        public static bool MapPointerToVisibility(IntPtr data)
        {
            // Any non-zero value means the cursor is visible.
            return Marshal.PtrToStructure<sPCOIP_CLIENT_CURSOR_VISIBILITY>(data).visible != 0;
        }

        public static Point MapPointerToCursorLocation(IntPtr data)
        {
            var position = Marshal.PtrToStructure<sPCOIP_CLIENT_CURSOR_POSITION>(data);
            return new Point(position.x, position.y);
        }
    }
}
