/*
 * A device a plugin reports, with an identifier and display name fixed at construction.
 */
namespace WorkSpacesClient.Common.Protocol
{
    public class PluginDevice
    {
        public string Id { get; }

        public string Name { get; }

        public PluginDevice(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
