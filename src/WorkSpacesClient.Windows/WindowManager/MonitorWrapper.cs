/*
 * Pairs a Monitor with a friendly name and, when built from an existing Monitor, the local Screen.
 * The raw-value constructor creates the Monitor itself and leaves LocalScreen null. The size,
 * position, name, primary and DPI properties read through to the current Monitor, so replacing
 * Monitor changes them all.
 */
using System.Windows.Forms;
using DcvWpf;
using Monitor = DcvWpf.Monitor;

namespace WorkSpacesClient.Windows.WindowManager
{
    public class MonitorWrapper
    {
        public Monitor Monitor { get; set; }
        public string FriendlyName { get; set; }

        public Screen LocalScreen { get; set; }

        public MonitorWrapper(Monitor monitor, string friendlyName, Screen localScreen)
        {
            Monitor = monitor;
            FriendlyName = friendlyName;
            LocalScreen = localScreen;
        }

        public MonitorWrapper(string name, string friendlyName, uint width, uint height, uint x, uint y, bool isPrimary, uint dpi)
        {
            Monitor = new Monitor(name, width, height, x, y, isPrimary, dpi);
            FriendlyName = friendlyName;
        }

        public uint Width { get { return Monitor.Width; } }
        public uint Height { get { return Monitor.Height; } }
        public uint X { get { return Monitor.X; } }
        public uint Y { get { return Monitor.Y; } }
        public string Name { get { return Monitor.Name; } }
        public bool IsPrimary { get { return Monitor.IsPrimary; } }
        public uint Dpi { get { return Monitor.Dpi; } }

        public override string ToString()
        {
            // Uses the Monitor's own ToString for everything except the friendly name.
            return string.Format("{0}, FriendlyName: {1}", Monitor, FriendlyName);
        }
    }
}
