// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PCoIPEventLevel
    {
        PCOIP_EVENT_LEVEL_ERROR,
        PCOIP_EVENT_LEVEL_INFORMATION,
        PCOIP_EVENT_LEVEL_VERBOSE,
        PCOIP_EVENT_LEVEL_DEBUG
    }
}
