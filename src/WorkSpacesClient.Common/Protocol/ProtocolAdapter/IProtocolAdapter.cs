/*
 * What every adapter exposes: its name, device plugin, a terminate-after-exit flag, and events for
 * state changes and RTT updates.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface IProtocolAdapter
    {
        string Name { get; }

        IAVPlugin AVPlugin { get; }

        bool SafeTerminateAfterExit { get; }

        event EventHandler<ProtocolState> ProtocolStateChanged;

        event EventHandler<int> RTTUpdated;
    }
}
