/*
 * Specialises PluginDetails for the USB channel, and its constructor rejects any other channel id.
 * GetUsbDevices first asks the plugin to refresh its device list. It then reads four string
 * properties per index through the base two-call Enumerate helper, stopping at the first failed
 * read and leaving hubs out of the result.
 */
using System;
using System.Collections.Generic;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    public class UsbPlugin : PluginDetails
	{
        private enum UsbConfigureProperty
		{
			EnableDevice = 0,
			DisableDevice = 1,
			UpdateDeviceList = 2
		}
		/// <summary>
		/// Implicit values 0 to 3; GetDeviceName (0) equals the base DeviceNameProperty.
		/// </summary>
		private enum UsbEnumerateProperty
		{
			GetDeviceName,
			GetDeviceClass,
			GetDeviceId,
			GetDeviceState
		}

		public UsbPlugin(PluginSummary pluginSummary)
			: base(pluginSummary)
		{
			if (PluginType != PluginType.Usb)
			{
				throw new ArgumentException("USB Plugin created with incorrect channel");
			}
		}

		public List<UsbDevice> GetUsbDevices()
		{
			Configure(_thunk, (int)UsbConfigureProperty.UpdateDeviceList, ""); //Must send any fake String for update list
			var usbDevices = new List<UsbDevice>();
			// && short-circuits, so after the first failing property the remaining ones are not
			// queried and the loop ends. A device is kept only when all four reads succeed. For
			// example, if the name read fails at index 2, the result holds devices 0 and 1, minus
			// any hubs.
			bool lastSuccess = true; //Used for correctly terminating enumerator for each subvalue
			int index = 0;
            string name = "";
            string deviceClass = "";
            string id = "";
            string state = "";
            do
			{
                lastSuccess = lastSuccess && TryGetInfoForProperty(index, (int)UsbEnumerateProperty.GetDeviceName, out name);
                lastSuccess = lastSuccess && TryGetInfoForProperty(index, (int)UsbEnumerateProperty.GetDeviceClass, out deviceClass);
                lastSuccess = lastSuccess && TryGetInfoForProperty(index, (int)UsbEnumerateProperty.GetDeviceId, out id);
                lastSuccess = lastSuccess && TryGetInfoForProperty(index, (int)UsbEnumerateProperty.GetDeviceState, out state);

                if (lastSuccess)
				{
					var usbDevice = new UsbDevice(name, deviceClass, id, state);
					Log.Debug($"USB Device: [{usbDevice.Name}] [{usbDevice.Id} [{usbDevice.DeviceClass}] [{usbDevice.Redirected}]");
                    if (usbDevice.DeviceType != RedirectedDeviceType.Hub)
                    {
                        usbDevices.Add(usbDevice);
                    }
					// Hubs also advance the index, so skipping one never repeats the same index.
					++index;
				}
			}
			while (lastSuccess);

			return usbDevices;
		}

		/// <summary>
		/// Gives the enum argument its own overload, which forwards to the base int version.
		/// </summary>
		private bool TryGetInfoForProperty(int index, UsbEnumerateProperty property, out string value)
		{
			return base.TryGetInfoForProperty(index, (int) property, out value);
		}
	}
}
