using System;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.InSession
{
    /// <summary>Tells whoever listens that the protocol's list of redirectable USB devices changed.</summary>
    public class UsbNotificator : IUsbNotificator
    {
        public event EventHandler UsbDevicesChanged;

        public void NotifyChanges()
        {
            Log.Debug("USB device list changed");
            UsbDevicesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
