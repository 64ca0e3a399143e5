// Stands in for the SWIG pointer wrapper of the WSP SDK's plugin inbound function type.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void
    {
        private readonly IntPtr _swigCPtr;

        public SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void(IntPtr cPtr, bool futureUse)
        {
            _swigCPtr = cPtr;
        }

        public static IntPtr getCPtr(SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void obj)
        {
            return obj == null ? IntPtr.Zero : obj._swigCPtr;
        }
    }
}
