// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PcoipKeyboardEvent
    {
        PCOIP_KB_MAKE_EVENT,
        PCOIP_KB_BREAK_EVENT,
        PCOIP_UNICODE_MAKE_EVENT,
        PCOIP_UNICODE_BREAK_EVENT
    }
}
