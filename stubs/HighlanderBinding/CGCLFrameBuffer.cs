// Stands in for the WSP SDK's CGCLFrameBuffer struct: a view on the host's frame-buffer slot, so what the
// client sets here is what the host draws into.
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class CGCLFrameBuffer
    {
        private static readonly int BufferOffset = (int)Marshal.OffsetOf<NativeFrameBuffer>(nameof(NativeFrameBuffer.buffer));
        private static readonly int StrideOffset = (int)Marshal.OffsetOf<NativeFrameBuffer>(nameof(NativeFrameBuffer.stride));
        private readonly IntPtr _cPtr;

        public CGCLFrameBuffer(IntPtr cPtr, bool cMemoryOwn)
        {
            _cPtr = cPtr;
        }

        public IntPtr buffer
        {
            get => Marshal.ReadIntPtr(_cPtr, BufferOffset);
            set => Marshal.WriteIntPtr(_cPtr, BufferOffset, value);
        }

        public int stride
        {
            get => Marshal.ReadInt32(_cPtr, StrideOffset);
            set => Marshal.WriteInt32(_cPtr, StrideOffset, value);
        }
    }
}
