// Stand-in for the PCoIP client SDK binding (SWIG wrapper of the PCoIP WSE window-embedding layer).
using System;
using WorkSpacesClient.Common.Protocol;

namespace WorkspacesClient.Binding.Windows
{
    public static class PcoipCoreWseWrapper
    {
        public static bool pcoip_wse_set_client_properties(WSEClientProperties clientProperties)
        {
            throw new NotImplementedException();
        }

        public static bool pcoip_wse_client_topology_changed(WSEClientUIProperties uiProperties)
        {
            throw new NotImplementedException();
        }
    }
}
