/*
 * The protocol's screen limit and connection type.
 */
namespace WorkSpacesClient.Common.Protocol.ProtocolAdapter
{
    public interface IProtocolSettingsAdapter
    {
        int MaxNumberOfScreens { get; }

        string ConnectionType { get; }
    }
}
