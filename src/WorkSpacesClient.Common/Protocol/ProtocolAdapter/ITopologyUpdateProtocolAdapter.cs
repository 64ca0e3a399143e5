/*
 * Requests the screen topology and adjusts screen locations for the protocol.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface ITopologyUpdateProtocolAdapter
    {
        void RequestTopology();

        List<Topology> AdjustScreenLocationsBasedOnProtocol(List<Topology> topologies);
    }
}
