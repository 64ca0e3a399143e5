// Stand-in for the PCoIP client SDK binding (SWIG wrapper of the PCoIP WSE window-embedding layer).
// It keeps the session windows it is given; a window handle of zero is refused, as the layer cannot embed into it.
using System;
using System.Linq;
using WorkSpacesClient.Common.Protocol;

namespace WorkspacesClient.Binding.Windows
{
    public static class PcoipCoreWseWrapper
    {
        private static readonly object Sync = new object();
        private static IntPtr[] _windowHandles;

        public static bool pcoip_wse_set_client_properties(WSEClientProperties clientProperties)
        {
            return Keep(clientProperties.WindowHandles, requireProperties: false);
        }

        public static bool pcoip_wse_client_topology_changed(WSEClientUIProperties uiProperties)
        {
            return Keep(uiProperties.WindowHandles, requireProperties: true);
        }

        private static bool Keep(IntPtr[] windowHandles, bool requireProperties)
        {
            lock (Sync)
            {
                if (windowHandles == null || windowHandles.Any(h => h == IntPtr.Zero) || (requireProperties && _windowHandles == null))
                {
                    return false;
                }

                _windowHandles = (IntPtr[])windowHandles.Clone();
                return true;
            }
        }
    }
}
