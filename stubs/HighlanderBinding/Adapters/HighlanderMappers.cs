// Stands in for the WSP SDK binding's dirty-rectangle mappers.
using System.Drawing;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.Highlander.Adapters
{
    public static class HighlanderMappers
    {
        public static Rectangle[] DirtyRectanglesFromHighlander(IntPtr dirtyRectangles, int numberOfRectangles)
        {
            if (dirtyRectangles == IntPtr.Zero || numberOfRectangles <= 0)
            {
                return Array.Empty<Rectangle>();
            }

            var size = Marshal.SizeOf<NativeRect>();
            var rectangles = new Rectangle[numberOfRectangles];
            for (var i = 0; i < numberOfRectangles; i++)
            {
                var rect = Marshal.PtrToStructure<NativeRect>(dirtyRectangles + i * size);
                rectangles[i] = new Rectangle(rect.x, rect.y, rect.width, rect.height);
            }

            return rectangles;
        }

        public static Rectangle GetCompleteDirtyRectangle(Rectangle[] rectangles)
        {
            if (rectangles == null || rectangles.Length == 0)
            {
                return Rectangle.Empty;
            }

            return rectangles.Skip(1).Aggregate(rectangles[0], Rectangle.Union);
        }
    }
}
