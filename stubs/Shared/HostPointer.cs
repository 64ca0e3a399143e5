// Shared by the PCoIP and WSP stand-in hosts (a source file linked into both projects): the pointer shape each host
// raises after connect, a 32x32 arrow in 32-bit BGRA, rows top-down, hot spot at its tip.
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows
{
    internal static class HostPointer
    {
        public const int Size = 32;

        /// <summary>Hands over the arrow's pixels in unmanaged memory that lives for the call, with their length in bytes.</summary>
        public static void WithArrow(Action<IntPtr, int> use)
        {
            var pixels = new byte[Size * Size * 4];
            for (var y = 0; y < Size * 3 / 4; y++)
            {
                for (var x = 0; x <= y / 2; x++)
                {
                    var shade = x == 0 || x == y / 2 || y == Size * 3 / 4 - 1 ? (byte)0 : (byte)255;
                    var pixel = (y * Size + x) * 4;
                    pixels[pixel] = pixels[pixel + 1] = pixels[pixel + 2] = shade;
                    pixels[pixel + 3] = 255;
                }
            }

            var pointer = Marshal.AllocHGlobal(pixels.Length);
            try
            {
                Marshal.Copy(pixels, 0, pointer, pixels.Length);
                use(pointer, pixels.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }
    }
}
