// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    [System.Flags]
    public enum PcoipMouseButton
    {
        PCOIP_MOUSE_EVENT_BUTTON_LEFT = 1,
        PCOIP_MOUSE_EVENT_BUTTON_RIGHT = 2,
        PCOIP_MOUSE_EVENT_BUTTON_MIDDLE = 4
    }
}
