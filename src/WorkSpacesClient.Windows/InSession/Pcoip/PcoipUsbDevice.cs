using WorkSpacesClient.Binding.Windows.PCoIP;

namespace InSession.Pcoip
{
    /// <summary>A USB device the PCoIP client core reports as redirectable.</summary>
    public class PcoipUsbDevice
    {
        public uint handle { get; set; }

        public string Name { get; set; }

        public ushort VendorId { get; set; }

        public ushort ProductId { get; set; }

        public PcoipUsbDeviceState State { get; set; }

        public bool IsHumanInteractableDevice { get; set; }
    }
}
