/*
 * Reads one native USB device record from a pointer and copies its fields into a new
 * PcoipUsbDevice.
 */
using System;
using System.Runtime.InteropServices;
using WorkSpacesClient.Binding.Windows.PCoIP;

namespace InSession.Pcoip
{
    public static class PcoipUsbMapper
    {
        /// <summary>
        /// 0x03 is the USB class code for human interface devices such as keyboards and mice.
        /// </summary>
        private const byte HidDeviceClass = 0x03;

        public static PcoipUsbDevice MapFrom(IntPtr data)
        {
            var device = Marshal.PtrToStructure<sPCOIP_USB_DEVICE>(data);
            // Surrounding whitespace is trimmed from the name, and a null name stays null.
            return new PcoipUsbDevice
            {
                handle = device.handle,
                Name = device.name?.Trim(),
                VendorId = device.vid,
                ProductId = device.pid,
                State = device.state,
                IsHumanInteractableDevice = device.device_class == HidDeviceClass
            };
        }
    }
}
