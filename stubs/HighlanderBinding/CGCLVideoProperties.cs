// Stands in for the WSP SDK's CGCLVideoProperties struct (the webcam resolution the host proposes).
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLVideoProperties
    {
        public CGCLVideoProperties(IntPtr cPtr, bool cMemoryOwn)
        {
            if (cPtr == IntPtr.Zero)
            {
                return;
            }

            var properties = Marshal.PtrToStructure<NativeVideoProperties>(cPtr);
            width = properties.width;
            height = properties.height;
        }

        public CGCLVideoProperties()
        {
        }

        public int width { get; set; }

        public int height { get; set; }
    }
}
