/*
 * Requests a new layout from the protocol adapter when the window manager's screen topology
 * differs from the last one acted on, or when the caller forces it.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Common.InSession
{
    /// <summary>Asks the protocol for a new layout when the session windows' screens change.</summary>
    public class TopologyChangedHandler
    {
        private readonly IWindowManager _windowManager;
        private readonly ITopologyUpdateProtocolAdapter _protocolAdapter;
        private List<Topology> _lastTopologies;

        public TopologyChangedHandler(IWindowManager windowManager, ITopologyUpdateProtocolAdapter protocolAdapter)
        {
            _windowManager = windowManager;
            _protocolAdapter = protocolAdapter;
        }

        public void TopologyChanged(bool forceUpdate)
        {
            var topologies = _windowManager.GetProtocolTopologies();
            if (!forceUpdate && SameTopologies(_lastTopologies, topologies))
            {
                return;
            }

            // Kept even on forced calls, so later unforced calls compare against this list.
            _lastTopologies = topologies;
            Log.Debug($"Topology changed (forced={forceUpdate}): {string.Join(" ", topologies ?? new List<Topology>())}");
            _protocolAdapter.RequestTopology();
        }

        private static bool SameTopologies(List<Topology> previous, List<Topology> current)
        {
            // A null on either side, or a different count, counts as changed, so the first call
            // always requests a layout.
            if (previous == null || current == null || previous.Count != current.Count)
            {
                return false;
            }

            // Pairs are compared by position: two screens listed in swapped order count as a
            // change.
            return previous.Zip(current).All(pair =>
                pair.First.ScreenArea == pair.Second.ScreenArea && pair.First.IsPrimary == pair.Second.IsPrimary);
        }
    }
}
