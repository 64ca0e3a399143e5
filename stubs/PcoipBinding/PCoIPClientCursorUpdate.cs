// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPClientCursorUpdate
    {
        PCOIP_CLIENT_CURSOR_SHAPE_UPDATE,
        PCOIP_CLIENT_CURSOR_VISIBILITY_UPDATE,
        PCOIP_CLIENT_CURSOR_POS_UPDATE
    }
}
