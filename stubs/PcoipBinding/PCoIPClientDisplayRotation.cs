// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPClientDisplayRotation
    {
        PCOIP_CLIENT_DISPLAY_ROTATION_NONE,
        PCOIP_CLIENT_DISPLAY_ROTATION_90,
        PCOIP_CLIENT_DISPLAY_ROTATION_180,
        PCOIP_CLIENT_DISPLAY_ROTATION_270
    }
}
