namespace WorkSpacesClient.Common.InSession.Plugins.Clipboard
{
    /// <summary>Row layout of device-independent bitmaps (DIBs): rows padded to 32 bits and stored bottom-up.</summary>
    public static class DeviceIndependentBitmap
    {
        public static int Stride(int width, int bitsPerPixel) => (width * bitsPerPixel + 31) / 32 * 4;

        /// <summary>Copies top-down rows of <paramref name="sourceStride"/> bytes into bottom-up rows of <paramref name="targetStride"/> bytes.</summary>
        public static byte[] ToBottomUpRows(byte[] source, int sourceStride, int height, int targetStride)
        {
            var target = new byte[targetStride * height];
            if (source == null)
            {
                return target;
            }

            var rowBytes = Math.Min(sourceStride, targetStride);
            for (var row = 0; row < height; row++)
            {
                var sourceOffset = row * sourceStride;
                if (sourceOffset >= source.Length)
                {
                    break;
                }

                var count = Math.Min(rowBytes, source.Length - sourceOffset);
                Array.Copy(source, sourceOffset, target, (height - 1 - row) * targetStride, count);
            }

            return target;
        }
    }
}
