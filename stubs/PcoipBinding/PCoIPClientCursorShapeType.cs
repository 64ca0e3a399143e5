// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPClientCursorShapeType
    {
        PCOIP_CLIENT_CURSOR_SHAPE_COLOR,
        PCOIP_CLIENT_CURSOR_SHAPE_MONOCHROME
    }
}
