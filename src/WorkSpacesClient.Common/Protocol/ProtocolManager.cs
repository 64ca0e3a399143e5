/*
 * Stores one adapter at a time and derives everything else from it on each read: name and device
 * plugin pass through, and the settings, setup and topology views are that same adapter cast to
 * those interfaces. SetProtocol and ClearProtocol log each change at info level.
 */
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol.ProtocolAdapter;

namespace WorkSpacesClient.Common.Protocol
{
    /// <summary>Holds the protocol adapter of the current session and hands out the parts of it others need.</summary>
    public class ProtocolManager
    {
        private IProtocolAdapter _protocolAdapter;

        public IProtocolAdapter ProtocolAdapter => _protocolAdapter;

        public string Name => _protocolAdapter?.Name;

        public IAVPlugin AVPlugin => _protocolAdapter?.AVPlugin;

        /// <summary>
        /// as yields null when there is no adapter or it does not implement the interface, so
        /// callers must check for null.
        /// </summary>
        public IProtocolSettingsAdapter SettingsAdapter => _protocolAdapter as IProtocolSettingsAdapter;

        public ISetupProtocolAdapter SetupAdapter => _protocolAdapter as ISetupProtocolAdapter;

        public ITopologyUpdateProtocolAdapter TopologyAdapter => _protocolAdapter as ITopologyUpdateProtocolAdapter;

        /// <summary>
        /// Replaces any previous adapter without clearing it first; a null argument acts like a
        /// clear but logs an empty name.
        /// </summary>
        public void SetProtocol(IProtocolAdapter protocolAdapter)
        {
            Log.Info($"Protocol set to {protocolAdapter?.Name}");
            _protocolAdapter = protocolAdapter;
        }

        public void ClearProtocol()
        {
            Log.Info($"Protocol {_protocolAdapter?.Name} cleared");
            _protocolAdapter = null;
        }
    }
}
