// Stands in for the SWIG pointer wrapper of the WSP SDK's plugin init function type.
namespace WorkSpacesClient.Binding.Windows.Highlander
{
    public class SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void
    {
        private readonly IntPtr _swigCPtr;

        public SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void(IntPtr cPtr, bool futureUse)
        {
            _swigCPtr = cPtr;
        }

        public static IntPtr getCPtr(SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void obj)
        {
            return obj == null ? IntPtr.Zero : obj._swigCPtr;
        }
    }
}
