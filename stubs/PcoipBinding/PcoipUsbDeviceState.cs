// Stand-in for the PCoIP client SDK binding (SWIG-generated C# wrapper of the native PCoIP client core).
namespace WorkSpacesClient.Binding.Windows.PCoIP
{
    public enum PcoipUsbDeviceState
    {
        PCOIP_USB_STATE_PRESENT,
        PCOIP_USB_STATE_UNAUTHORIZED,
        PCOIP_USB_STATE_REMOVED
    }
}
