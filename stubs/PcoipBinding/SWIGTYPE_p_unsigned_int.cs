// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    /// <summary>SWIG handle to a native unsigned int, made by PcoipCoreWrapper.new_unsigned_intp.</summary>
    public class SWIGTYPE_p_unsigned_int
    {
        private HandleRef _swigCPtr;

        internal SWIGTYPE_p_unsigned_int(IntPtr cPtr)
        {
            _swigCPtr = new HandleRef(this, cPtr);
        }

        public static HandleRef getCPtr(SWIGTYPE_p_unsigned_int obj)
        {
            return obj == null ? new HandleRef(null, IntPtr.Zero) : obj._swigCPtr;
        }
    }
}
